/*
 * Code-behind of the UpdateWelcomePage screen; it only loads its markup.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class UpdateWelcomePage : Page
    {
        public UpdateWelcomePage()
        {
            InitializeComponent();
        }
    }
}
