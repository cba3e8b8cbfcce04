/*
 * Code-behind of the DonePage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class DonePage : Page
    {
        public DonePage()
        {
            InitializeComponent();
        }
    }
}
