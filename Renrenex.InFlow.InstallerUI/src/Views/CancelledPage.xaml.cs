/*
 * Code-behind of the CancelledPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class CancelledPage : Page
    {
        public CancelledPage()
        {
            InitializeComponent();
        }
    }
}
