/*
 * Shared base for the installer's view models; it adds nothing to MvvmLight's ViewModelBase.
 */
using GalaSoft.MvvmLight;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class RenrenexViewModelBase : ViewModelBase
    {
    }
}
