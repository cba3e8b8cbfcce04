/*
 * Code-behind of the CustomInstallPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class CustomInstallPage : Page
    {
        public CustomInstallPage()
        {
            InitializeComponent();
        }
    }
}
