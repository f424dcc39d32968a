using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.Themes;

public class CustomTreeViewItem : TreeViewItem
{
    static CustomTreeViewItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTreeViewItem), new FrameworkPropertyMetadata(typeof(CustomTreeViewItem)));
    }

    public CustomTreeViewItem()
    {
        // A resource reference follows a later swap of the style resource; a missing key leaves
        // the default style in place.
        this.SetResourceReference(StyleProperty, "CustomTreeViewItemStyle");
    }
}
