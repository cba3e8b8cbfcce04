/*
 * Code-behind of the ErrorPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class ErrorPage : Page
    {
        public ErrorPage()
        {
            InitializeComponent();
        }
    }
}
