namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    /// <summary>
    /// Shown while the wizard waits, such as for the server search; it offers nothing.
    /// </summary>
    internal class LoadingPageViewModel : RenrenexViewModelBase
    {
    }
}
