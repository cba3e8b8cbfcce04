/*
 * Backs a waiting page with one command, which resolves ProcessManager from the locator at each
 * use and calls its close method; no other work happens here.
 */
using GalaSoft.MvvmLight.Command;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	internal class WaitingForInFlowToClosePageViewModel : RenrenexViewModelBase
	{
		public System.Windows.Input.ICommand CloseInFlowCommand
		{
			get
			{
				if (this._closeInFlowCommand == null)
				{
					this._closeInFlowCommand = new RelayCommand(delegate ()
					{
						this._processManager.CloseInFlow();
					});
				}
				return this._closeInFlowCommand;
			}
		}

		private ProcessManager _processManager
		{
			get
			{
				return Locator.Get<ProcessManager>();
			}
		}

		private System.Windows.Input.ICommand _closeInFlowCommand;
	}
}
