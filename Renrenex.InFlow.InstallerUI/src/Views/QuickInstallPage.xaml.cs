/*
 * Code-behind of the QuickInstallPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class QuickInstallPage : Page
    {
        public QuickInstallPage()
        {
            InitializeComponent();
        }
    }
}
