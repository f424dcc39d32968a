namespace RalriNia.Model.Authentication
{
	/// <summary>
	/// The ways an activation can be obtained. The numbers are explicit and should stay stable.
	/// </summary>
	public enum ActivationType
	{
		AuthWebSite = 0,
		KeyLicense = 1,
		PromoCode = 2
	}
}
