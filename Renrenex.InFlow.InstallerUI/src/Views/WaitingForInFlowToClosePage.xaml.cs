/*
 * Code-behind of the WaitingForInFlowToClosePage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class WaitingForInFlowToClosePage : Page
    {
        public WaitingForInFlowToClosePage()
        {
            InitializeComponent();
        }
    }
}
