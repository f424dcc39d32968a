using System.Windows.Controls;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// The busy indicator the windows show while they wait for a server.
    /// </summary>
    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl()
        {
            IsIndeterminate = true;
            Width = 120;
            Height = 6;
        }
    }
}
