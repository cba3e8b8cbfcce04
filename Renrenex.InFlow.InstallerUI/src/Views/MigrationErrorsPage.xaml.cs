/*
 * Code-behind of the MigrationErrorsPage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class MigrationErrorsPage : Page
    {
        public MigrationErrorsPage()
        {
            InitializeComponent();
        }
    }
}
