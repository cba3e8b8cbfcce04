/*
 * Code-behind of the SelectServerPage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class SelectServerPage : Page
    {
        public SelectServerPage()
        {
            InitializeComponent();
        }
    }
}
