/*
 * Holds the display data for one cleaner menu group as an IGroup, keeping its startup entries in
 * an observable collection so that bound views see entries being added and removed.
 */
using RalriNia.Model.Base;
using RalriNia.Model.ComponentModel;
using System.Collections.ObjectModel;
using Shared.Model.Enums;

public class CleanerMenuGroup : IGroup
{
    public string Name { get; set; }
    public string Version { get; set; } 
    public string TitleName { get; set; }
    public string Description { get; set; }
    public MenuIcon Icon { get; set; }
    public string IconBgColor { get; set; }
    public MenuIcon HoverIcon { get; set; }
    public bool IsVisible { get; set; }
    public EnumCleanerMenu Tag { get; set; }
    public ObservableCollection<StartupEntry> Children { get; set; }

    public CleanerMenuGroup()
    {

        IconBgColor =  "#18000000"; 
        // Every new group starts hidden until a caller sets IsVisible.
        IsVisible = false;
        // Starts empty and non-null so entries can be added at once, but the public setter still
        // lets callers replace it or set it to null.
        Children = new ObservableCollection<StartupEntry>();
    }
}
