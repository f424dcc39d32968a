/*
 * Tree view item that exposes its expanded state as two bindable properties and raises
 * PropertyChanged for both whenever it expands or collapses, so bindings stay in step with
 * IsExpanded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.Themes;

public class CustomTreeViewItem : TreeViewItem, INotifyPropertyChanged
{
    static CustomTreeViewItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTreeViewItem), new FrameworkPropertyMetadata(typeof(CustomTreeViewItem)));
    }

    public CustomTreeViewItem()
    {
        // A resource reference, so the style is looked up in resources and follows later changes
        // to that key.
        this.SetResourceReference(StyleProperty, "CustomTreeViewItemStyle");
    }

    /// <summary>
    /// The expand toggle (two-way) and its arrow follow IsExpanded.
    /// </summary>
    public bool ChevronStatus
    {
        get => IsExpanded;
        set => IsExpanded = value;
    }

    public bool ArrowStatus => IsExpanded;

    public event PropertyChangedEventHandler PropertyChanged;

    protected override void OnExpanded(RoutedEventArgs e)
    {
        base.OnExpanded(e);
        OnStatusChanged();
    }

    protected override void OnCollapsed(RoutedEventArgs e)
    {
        base.OnCollapsed(e);
        OnStatusChanged();
    }

    /// <summary>
    /// ChevronStatus and ArrowStatus have no storage of their own, so both are reported after every
    /// change.
    /// </summary>
    private void OnStatusChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChevronStatus)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ArrowStatus)));
    }
}
