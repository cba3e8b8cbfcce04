/*
 * Code-behind of the DowngradePage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class DowngradePage : Page
    {
        public DowngradePage()
        {
            InitializeComponent();
        }
    }
}
