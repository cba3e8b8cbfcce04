/*
 * Code-behind of the LoadingPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class LoadingPage : Page
    {
        public LoadingPage()
        {
            InitializeComponent();
        }
    }
}
