/*
 * Plain icon-name, label and value strings with no change notification; DeviceInfo keeps a list of
 * these.
 */
namespace RalveRio.Model;

public class ShowDeviceInfoProperty
{
    private string _iconName;
    private string _name;
    private string _value;

    public string IconName
    {
        get => _iconName;
        set => _iconName = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string Value
    {
        get => _value;
        set => _value = value;
    }
}
