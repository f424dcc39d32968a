/*
 * Holds one group of installed-app entries, together with the name, title, description, icons and
 * cleaner-menu tag of the group that shows them.
 */
using RalriNia.Model.Base;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriNia.Model.Uninstaller;

public class UninstallerGroup : IGroup
{
    /// <summary>
    /// ObservableCollection lets bound lists follow each add and remove.
    /// </summary>
    public ObservableCollection<InstalledAppEntity> InstalledAppEntries { get; set; } = new();
    public string Name { get; set; }
    public string TitleName { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Virtual, so a derived group can override the icon, while HoverIcon cannot be overridden.
    /// </summary>
    public virtual MenuIcon Icon { get; set; }
    public MenuIcon HoverIcon { get; set; } //неактивный
    public EnumCleanerMenu Tag { get; set; }
}
