/*
 * Code-behind of the UninstallWelcomePage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class UninstallWelcomePage : Page
    {
        public UninstallWelcomePage()
        {
            InitializeComponent();
        }
    }
}
