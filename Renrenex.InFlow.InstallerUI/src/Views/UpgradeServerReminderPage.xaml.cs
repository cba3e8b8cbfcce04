/*
 * Code-behind of the UpgradeServerReminderPage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class UpgradeServerReminderPage : Page
    {
        public UpgradeServerReminderPage()
        {
            InitializeComponent();
        }
    }
}
