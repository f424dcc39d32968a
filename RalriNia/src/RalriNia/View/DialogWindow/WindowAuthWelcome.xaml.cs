/*
 * A modal dialog that dims its parent window while open and, once closed, holds in Result whether
 * the user chose OK (true) or close (false). It is owned by the parent and centred over it.
 */
using System.Windows;
using RalriNia.View.Base;

namespace RalriNia.View.DialogWindow
{
    public partial class WindowAuthWelcome : Window
    {
        /// <summary>
        /// Only btnOK_Click sets this to true, so closing the window in any other way leaves it
        /// false.
        /// </summary>
        public bool Result = false;
        private IJWindow parentWindow { get; set; }

        public WindowAuthWelcome(IJWindow parentWindow)
        {
            InitializeComponent();

            // With a null parent the dialog gets no owner and no overlay, and both click handlers
            // skip the overlay call through the null-conditional operator.
            if (parentWindow == null)
                return;

            this.parentWindow = parentWindow;
            Owner = (Window)parentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The overlay is shown here; the close and OK buttons hide it again.
            parentWindow.SetOverlay(Visibility.Visible);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            parentWindow?.SetOverlay(Visibility.Collapsed);
            Result = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            parentWindow?.SetOverlay(Visibility.Collapsed);
            Result = true;
            Close();
        }
    }
}
