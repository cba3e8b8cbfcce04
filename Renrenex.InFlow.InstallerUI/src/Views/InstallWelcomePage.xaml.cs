/*
 * Code-behind of the InstallWelcomePage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class InstallWelcomePage : Page
    {
        public InstallWelcomePage()
        {
            InitializeComponent();
        }
    }
}
