/*
 * Code-behind of the CancelPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class CancelPage : Page
    {
        public CancelPage()
        {
            InitializeComponent();
        }
    }
}
