/*
 * Displays an error text with an optional title in a dialog. Given a parent IJWindow, the dialog
 * is owned by it, centred on it and turns on the parent's overlay, which the OK button turns off
 * again after closing.
 */
using RalriNia.View.Base;
using System;
using System.Windows;

namespace RalriNia.View.DialogWindow
{
    public partial class WindowErrorShow : Window
    {
        /// <summary>
        /// Kept so that btnOK_Click can reach the parent's overlay.
        /// </summary>
        IJWindow parentWindow { get; set; }

        public WindowErrorShow(IJWindow parentWindow, string errorText, string title = "")
        {
            InitializeComponent();

            if (parentWindow != null)
            {
                this.parentWindow = parentWindow;
                // The cast requires the IJWindow to also be a Window; any other implementation
                // throws InvalidCastException here.
                this.Owner = (Window)parentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Paired with the SetOverlay call in btnOK_Click.
                parentWindow.SetOverlay(Visibility.Visible);
            }

            this.tbErrorTitle.Text = title;
            this.tbErrorText.Text = errorText;

            // Null or empty title hides the title line instead of showing a blank row.
            if (String.IsNullOrEmpty(title))
            {
                tbErrorTitle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Without an owner, parentWindow stays null, so btnOK_Click has no overlay to hide.
        /// </summary>
        public WindowErrorShow(string errorText, string title = "")
        {
            InitializeComponent();

            this.tbErrorTitle.Text = title;
            this.tbErrorText.Text = errorText;

            if (String.IsNullOrEmpty(title))
            {
                tbErrorTitle.Visibility = Visibility.Collapsed;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
            parentWindow?.SetOverlay(Visibility.Collapsed);
        }
    }
}
