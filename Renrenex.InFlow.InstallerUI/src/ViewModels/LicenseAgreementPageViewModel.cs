/*
 * Backs the license page with one back command, which sends a NavigateBackMessage;
 * RootWindowViewModel handles it by popping its screen stack.
 */
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	internal class LicenseAgreementPageViewModel : RenrenexViewModelBase
	{
		public System.Windows.Input.ICommand BackCommand
		{
			get
			{
				if (this._backCommand == null)
				{
					this._backCommand = new RelayCommand(delegate ()
					{
						this.MessengerInstance.Send(new NavigateBackMessage());
					});
				}
				return this._backCommand;
			}
		}

		private System.Windows.Input.ICommand _backCommand;
	}
}
