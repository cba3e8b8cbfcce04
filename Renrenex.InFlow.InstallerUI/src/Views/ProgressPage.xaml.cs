/*
 * Code-behind of the ProgressPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class ProgressPage : Page
    {
        public ProgressPage()
        {
            InitializeComponent();
        }
    }
}
