using RalriNia.Controller.Utilities;
using Shared.Services;
using System.Windows.Controls;

namespace RalriNia.View.Pages.Setting
{
    public partial class PageAboutProgram : Page
    {
        public PageAboutProgram()
        {
            InitializeComponent();
            tbProgramName.Text = LocService.GetString("APP_TITLE");
            tbVersion.Text = SettingsUtility.Version();
        }
    }
}
