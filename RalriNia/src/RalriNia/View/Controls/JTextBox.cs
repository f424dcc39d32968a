using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// The text box of the entry windows: Enter raises EnterPressed; with a Pattern set, every
    /// change raises ValidationPassed or ValidationFailed.
    /// </summary>
    public class JTextBox : TextBox
    {
        public string Pattern { get; set; }

        public event Action EnterPressed;
        public event Action ValidationPassed;
        public event Action ValidationFailed;

        public string GetText() => Text.Trim();

        public void ClearText() => Text = "";

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
                EnterPressed?.Invoke();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrEmpty(Pattern))
                return;
            if (Regex.IsMatch(GetText(), Pattern))
                ValidationPassed?.Invoke();
            else
                ValidationFailed?.Invoke();
        }
    }
}
