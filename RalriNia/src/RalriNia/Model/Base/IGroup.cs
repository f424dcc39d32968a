using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;

namespace RalriNia.Model.Base
{
    /// <summary>
    /// A menu group: what the main menu shows and what its start page runs.
    /// </summary>
    public interface IGroup
    {
        string Name { get; set; }
        string TitleName { get; set; }
        string Description { get; set; }
        MenuIcon Icon { get; set; }
        MenuIcon HoverIcon { get; set; }
        EnumCleanerMenu Tag { get; set; }
    }
}
