/*
 * Code-behind of the LicenseAgreementPage screen; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI.Views
{
    public partial class LicenseAgreementPage : Page
    {
        public LicenseAgreementPage()
        {
            InitializeComponent();
        }
    }
}
