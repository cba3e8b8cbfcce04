/*
 * Code-behind of the UninstalledPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class UninstalledPage : Page
    {
        public UninstalledPage()
        {
            InitializeComponent();
        }
    }
}
