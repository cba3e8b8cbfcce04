/*
 * Code-behind of the CustomInstallServerPage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class CustomInstallServerPage : Page
    {
        public CustomInstallServerPage()
        {
            InitializeComponent();
        }
    }
}
