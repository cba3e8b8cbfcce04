/*
 * Code-behind of the AlphaInstalledPage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class AlphaInstalledPage : Page
    {
        public AlphaInstalledPage()
        {
            InitializeComponent();
        }
    }
}
