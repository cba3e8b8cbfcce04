/*
 * Code-behind for the update progress page; InitializeComponent loads its XAML layout.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class UpdateProgressPage : Page
    {
        public UpdateProgressPage()
        {
            InitializeComponent();
        }
    }
}
