using System.Collections.Generic;

namespace RalriNia.Model.ComponentModel;

public class MainMenuGroup
{
    public string GroupName { get; set; }
    public List<MainMenuItem> Items { get; set; } = new List<MainMenuItem>();
    public string GroupTag { get; set; }
}

public class MainMenuItem
{
    public string Name { get; set; }
    public string TitleName { get; set; }
    public MenuIcon Icon { get; set; }
    public MenuIcon HoverIcon { get; set; }
}

/// <summary>
/// Icon chosen by name, with its display size; garbage files and folders use 30 by 30.
/// </summary>
public class MenuIcon
{
    //active icon
    public string Name { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    // An image instead of the named icon (the Android app icons, an ImageSource); typed object so
    // the class keeps no WPF type and still loads where WPF is missing.
    public object Image { get; set; }
}

public class AnimationStruct
{
    public string Name { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public double ScaleX { get; set; }
    public double ScaleY { get; set; }
}
