/*
 * Asks a question with two answer buttons whose captions come from the caller, and centres itself
 * on the window that owns it. The constructor loads ButtonStyle.xaml and gives the favoured button
 * the ButtonApply style and the other the ButtonCancel style. Either click stores its side in
 * Answer and closes the window, and the caller reads Answer afterwards.
 */
using Shared.Model.Enums;
using System.Windows;
using CybeDor.Model.Enums;

namespace RalriNia.View.DialogWindow
{
    public partial class WindowQuestionLeftRight : Window
    {
        /// <summary>
        /// Keeps the enum's default value if the window is closed without either button being
        /// clicked.
        /// </summary>
        public EnumBtnPriority Answer { get; private set; }

        /// <param name="owner">
        /// Родитель окна
        /// </param>
        /// <param name="btnPriority">BtnLeft/BtnRigt - окрашивает в акцентный цвет левую/правую кнопку ответа</param>
        public WindowQuestionLeftRight(Window owner, string questionText, EnumBtnPriority btnPriority, string btnLeftStr, string btnRigthStr)
        {
            InitializeComponent();

            this.btnQuestionText.Text = questionText;
            this.btnLeft.Content = btnLeftStr;
            this.btnRigth.Content = btnRigthStr;
            this.Owner = owner;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = new System.Uri("Styles/ButtonStyle.xaml", System.UriKind.Relative);
            // The dictionary indexer yields null for a missing key, and a null Style makes the
            // button fall back to its default look.
            Style styleBtnApply = (Style)resourceDictionary["ButtonApply"];
            Style styleBtnCancel = (Style)resourceDictionary["ButtonCancel"];

            // Any other enum value leaves both buttons with the styles set in the XAML.
            switch (btnPriority)
            {
                case EnumBtnPriority.Left:
                    btnRigth.Style = styleBtnCancel;
                    btnLeft.Style = styleBtnApply;
                    break;

                case EnumBtnPriority.Rigth:
                    btnRigth.Style = styleBtnApply;
                    btnLeft.Style = styleBtnCancel;
                    break;
            }
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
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
