using Shared.Model.Enums;
using System.Windows;
using CybeDor.Model.Enums;

namespace RalriNia.View.DialogWindow
{
    public partial class WindowQuestionLeftRight : Window
    {
        /// <summary>
        /// Closing the window without pressing either button leaves this at
        /// default(EnumBtnPriority), which is Left.
        /// </summary>
        public EnumBtnPriority Answer { get; private set; }

        /// <param name="owner">
        /// Родитель окна
        /// </param>
        /// <param name="btnPriority">Left/Rigth - левая/правая кнопка отвечает на Enter</param>
        public WindowQuestionLeftRight(Window owner, string questionText, EnumBtnPriority btnPriority, string btnLeftStr, string btnRigthStr)
        {
            InitializeComponent();

            this.btnQuestionText.Text = questionText;
            this.btnLeft.Content = btnLeftStr;
            this.btnRigth.Content = btnRigthStr;
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The prioritised button answers Enter (the button styles are not in the repo).
            btnLeft.IsDefault = btnPriority == EnumBtnPriority.Left;
            btnRigth.IsDefault = btnPriority == EnumBtnPriority.Rigth;
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same enum as btnPriority, so comparing the two shows whether the
            // highlighted button was chosen.
            Answer = EnumBtnPriority.Left;
            Close();
        }

        private void btnRigth_Click(object sender, RoutedEventArgs e)
        {
            Answer = EnumBtnPriority.Rigth;
            Close();
        }
    }
}
