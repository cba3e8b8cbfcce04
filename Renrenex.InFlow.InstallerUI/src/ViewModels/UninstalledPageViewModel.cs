/*
 * Defines the view models behind the installer's uninstalled, cancelled and upgrade-reminder
 * pages, and each one exposes a single command. Both close commands record a "Done_Close" usage
 * event and then send a CloseApplicationMessage through the inherited messenger. The continue
 * command asks the WiX bootstrapper engine to plan an install.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    internal class UninstalledPageViewModel : RenrenexViewModelBase
    {
        private ICommand _closeCommand;

        /// <summary>
        /// The tracker is looked up through Locator on every read rather than stored, so the
        /// tracker registered at the moment of use is the one called.
        /// </summary>
        private UsageTracker _usageTracker
        {
            get { return Locator.Get<UsageTracker>(); }
        }

        public ICommand CloseCommand
        {
            get
            {
                // The command is built on first read and then cached, so bindings that read
                // CloseCommand repeatedly get the same command instance.
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("Done_Close");
                    MessengerInstance.Send(new CloseApplicationMessage());
                }));
            }
        }
    }

    internal class CancelledPageViewModel : RenrenexViewModelBase
    {
        private ICommand _closeCommand;

        private UsageTracker _usageTracker
        {
            get { return Locator.Get<UsageTracker>(); }
        }

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    _usageTracker.RecordUsage("Done_Close");
                    MessengerInstance.Send(new CloseApplicationMessage());
                }));
            }
        }
    }

    internal class UpgradeServerReminderPageViewModel : RenrenexViewModelBase
    {
        private ICommand _continueCommand;
        private inFlowBootstrapperApplication _bootstrapper
        {
            get { return Locator.Get<inFlowBootstrapperApplication>(); }
        }

        public ICommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new RelayCommand(() =>
                {
                    // This only starts planning an install through the engine; applying that plan
                    // is not done in this command.
                    _bootstrapper.Engine.Plan(LaunchAction.Install);
                }));
            }
        }
    }
}
