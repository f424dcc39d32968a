using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// A sign-in service button: shows Image, and a click raises ButtonClick with ButtonName, or
    /// with its own name when ButtonName is not set.
    /// </summary>
    public class JBtnWithImage : Button
    {
        public string ButtonName { get; set; }

        public ImageSource Image
        {
            get => (Content as Image)?.Source;
            set => Content = new Image { Source = value };
        }

        public event Action<object, string> ButtonClick;

        protected override void OnClick()
        {
            base.OnClick();
            ButtonClick?.Invoke(this, ButtonName ?? Name);
        }
    }
}
