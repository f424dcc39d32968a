using RalveRio.Controller.Cleaners.Base;
using RalveRio.Controller.Utilities;
using RalveRio.Model.Garbage;
using Shared.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace RalveRio.View.Pages.Garbage
{
    /// <summary>
    /// The scan result as a tree of apps, categories and files with check boxes. Checking a node
    /// sets its children and recomputes its parents through GarbageUtility; the back button
    /// returns to the results page, which then cleans without asking again.
    /// </summary>
    public partial class PageResultDetails : Page
    {
        readonly GarbageGroup garbageGroup;
        readonly BaseCleaner cleaner;
        readonly GarbageUtility garbageUtility = new GarbageUtility();

        public PageResultDetails(GarbageGroup garbageGroup, BaseCleaner cleaner)
        {
            InitializeComponent();
            this.garbageGroup = garbageGroup;
            this.cleaner = cleaner;
            tbGroupName.Text = garbageGroup.TitleName;

            // A hidden category (IsVisible false) shows its files directly under the app. The
            // cleaners leave the files' Parent unset; it is set here so a file's state reaches
            // its category and app.
            foreach (var app in garbageGroup.GarbageApps)
            {
                var appNode = CreateNode(app);
                foreach (var category in app.GarbageCategories)
                {
                    var node = appNode;
                    if (category.IsVisible) appNode.Items.Add(node = CreateNode(category));
                    foreach (var file in category.GarbageFiles)
                    {
                        file.Parent = category;
                        node.Items.Add(CreateNode(file));
                    }
                }
                treeViewTrash.Items.Add(appNode);
            }
            UpdateTotalSize();
        }

        TreeViewItem CreateNode(GarbageBase item)
        {
            var checkBox = new CheckBox { Content = item is GarbageFile file ? file.Path : item.TitleName, DataContext = item };
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(GarbageBase.IsChecked)));
            checkBox.Click += CheckBox_Click;
            var icon = new Image { Source = item.Icon?.Image as ImageSource, Width = 16, Margin = new Thickness(0, 0, 4, 0) };
            return new TreeViewItem { Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { icon, checkBox } } };
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The binding has already written the new state into the item.
            var item = (GarbageBase)((CheckBox)sender).DataContext;
            garbageUtility.ChangeChildStatus(item, item.IsChecked);
            garbageUtility.ChangeParentStatus(item);
            UpdateTotalSize();
        }

        void UpdateTotalSize()
        {
            tbTotalSize.Text = garbageGroup.TotalSize.FormatFileSize();
        }

        void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new PageScanningResults(garbageGroup, cleaner, true));
        }
    }
}
