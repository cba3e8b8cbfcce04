/*
 * Tracks the main window's current screen and a back stack of earlier screens, updating both in
 * response to navigation messages from page view models. Forward navigation pushes the screen
 * being left and back navigation pops one. Every change is copied into the shared InstallerContext
 * and announced with a ScreenChangedMessage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
	internal class RootWindowViewModel : RenrenexViewModelBase
	{
		private InstallerContext _context
		{
			get
			{
				return Locator.Get<InstallerContext>();
			}
		}

		private inFlowBootstrapperApplication _bootstrapper
		{
			get
			{
				return Locator.Get<inFlowBootstrapperApplication>();
			}
		}

		private UsageTracker _usageTracker
		{
			get
			{
				return Locator.Get<UsageTracker>();
			}
		}

		public Screens? CurrentScreen
		{
			get
			{
				return this._currentScreen;
			}
			private set
			{
				if (this._currentScreen == value)
				{
					return;
				}
				this._currentScreen = value;
				base.RaisePropertyChanged("CurrentScreen");
			}
		}

		public bool IsLoading
		{
			get
			{
				return this._isLoading;
			}
			set
			{
				if (this._isLoading != value)
				{
					this._isLoading = value;
					base.RaisePropertyChanged("IsLoading");
				}
			}
		}

		public System.Windows.Input.ICommand LoadedCommand
		{
			get
			{
				if (this._loadedCommand == null)
				{
					this._loadedCommand = new RelayCommand(delegate ()
					{
						// Announces that the window has finished loading.
						this.MessengerInstance.Send(new UILoadedMessage());
					});
				}
				return this._loadedCommand;
			}
		}

		public RootWindowViewModel()
		{
			if (IsInDesignMode)
			{
				return;
			}
			// Navigation can be sent from thread-pool continuations, so it is run synchronously on
			// the UI dispatcher; if there is no dispatcher, the message is dropped.
			Messenger.Default.Register<NavigateMessage>(this, delegate (NavigateMessage msg)
			{
				Dispatcher dispatcher = Application.Current.Dispatcher;
				if (dispatcher == null)
				{
					return;
				}
				dispatcher.Invoke(new Action<NavigateMessage>(this.OnNavigateMessage), msg);
			});
			// Back messages are handled on the sender's thread, without dispatching.
			Messenger.Default.Register<NavigateBackMessage>(this, this.OnNavigateBackMessage);
		}

		private void OnNavigateMessage(NavigateMessage message)
		{
			this.OnNavigate(message.Screen);
		}

		private void OnNavigateBackMessage(NavigateBackMessage message)
		{
			this.OnNavigateBack();
		}

		private void OnNavigateBack()
		{
			// Needs a screen on the stack, since Stack.Pop throws InvalidOperationException when
			// empty. The screen being left is not pushed, so repeated back steps walk down the
			// history.
			this.ChangeScreen(this._previousScreens.Pop());
		}

		private void OnNavigate(Screens screen)
		{
			// The loading page is never pushed, so back skips it: going Welcome, then Loading,
			// then QuickInstall, and pressing back returns to Welcome.
			if (this.CurrentScreen != null && this.CurrentScreen != Screens.LoadingPage)
			{
				this._previousScreens.Push(this.CurrentScreen.Value);
			}
			this.ChangeScreen(screen);
		}

		private void ChangeScreen(Screens screen)
		{
			// The context is updated before the bound property and the broadcast, so listeners
			// reacting to either already see the new screen in the context.
			this._context.CurrentScreen = screen;
			this.CurrentScreen = screen;
			Messenger.Default.Send(new ScreenChangedMessage(screen));
		}

		private Stack<Screens> _previousScreens = new Stack<Screens>();

		private Screens? _currentScreen;

		private bool _isLoading;

		private System.Windows.Input.ICommand _loadedCommand;
	}
}
