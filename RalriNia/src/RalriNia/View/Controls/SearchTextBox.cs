using System;
using System.Windows.Controls;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// The pages' search field: raises SearchTextChanged with the whole text after every edit.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public event Action<string> SearchTextChanged;

        public string GetText() => Text;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SearchTextChanged?.Invoke(Text);
        }
    }
}
