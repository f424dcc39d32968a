/// <summary>
/// Two choices, numbered by order: Analize is 0 and the default value, Clearing is 1.
/// </summary>
public enum MaintenanceAction { 
	Analize,
	Clearing
}
