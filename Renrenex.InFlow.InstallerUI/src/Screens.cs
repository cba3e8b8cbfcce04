/*
 * Lists the wizard's screens and pairs each one, through its Page attribute, with the view type
 * that displays it. A NavigateMessage carries one of these values. RootWindow navigates its frame
 * to the page its ScreenProvider gives for the view model's current screen.
 */
namespace Renrenex.InFlow.InstallerUI
{
    /// <summary>
    /// The wizard's screens; each names the page that shows it.
    /// </summary>
    public enum Screens
    {
        /// <summary>
        /// Members are in alphabetical order, not the order in which the wizard shows them, so
        /// nothing here defines a sequence of screens.
        /// </summary>
        [Page(ControlType = typeof(Views.AlphaInstalledPage))]
        AlphaInstalledPage,
        [Page(ControlType = typeof(Views.CancelledPage))]
        CancelledPage,
        [Page(ControlType = typeof(Views.CancelPage))]
        CancelPage,
        [Page(ControlType = typeof(Views.CustomInstallPage))]
        CustomInstallPage,
        [Page(ControlType = typeof(Views.CustomInstallServerPage))]
        CustomInstallServerPage,
        [Page(ControlType = typeof(Views.DonePage))]
        DonePage,
        [Page(ControlType = typeof(Views.DowngradePage))]
        DowngradePage,
        [Page(ControlType = typeof(Views.ErrorPage))]
        ErrorPage,
        [Page(ControlType = typeof(Views.InstallWelcomePage))]
        InstallWelcomePage,
        [Page(ControlType = typeof(Views.LicenseAgreementPage))]
        LicenseAgreementPage,
        [Page(ControlType = typeof(Views.LoadingPage))]
        LoadingPage,
        [Page(ControlType = typeof(Views.MigrationErrorsPage))]
        MigrationErrorsPage,
        [Page(ControlType = typeof(Views.ProgressPage))]
        ProgressPage,
        [Page(ControlType = typeof(Views.QuickInstallPage))]
        QuickInstallPage,
        [Page(ControlType = typeof(Views.SelectServerPage))]
        SelectServerPage,
        [Page(ControlType = typeof(Views.UninstalledPage))]
        UninstalledPage,
        [Page(ControlType = typeof(Views.UninstallWelcomePage))]
        UninstallWelcomePage,
        [Page(ControlType = typeof(Views.UpdateWelcomePage))]
        UpdateWelcomePage,
        [Page(ControlType = typeof(Views.UpgradeServerReminderPage))]
        UpgradeServerReminderPage,
        [Page(ControlType = typeof(Views.WaitingForInFlowToClosePage))]
        WaitingForInFlowToClosePage
    }
}
