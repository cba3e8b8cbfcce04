/*
 * Starts the wizard's WPF side. It registers messenger handlers that close the main window, ask
 * for a backup path and repaint the window. It then shows the root window, records the window's
 * native handle in the shared InstallerContext, and asks the engine to detect.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Renrenex.InFlow.InstallerUI.Views;

namespace Renrenex.InFlow.InstallerUI
{
    /// <summary>
    /// The wizard's WPF application: shows the root window, then starts detection.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Each handler goes through Dispatcher because a WPF window may only be touched on the
            // thread that created it.
            Messenger.Default.Register<CloseApplicationMessage>(this, msg => Dispatcher.Invoke(() => MainWindow.Close()));
            Messenger.Default.Register<GetBackupFilePathMessage>(this, OnGetBackupFilePathMessage);
            Messenger.Default.Register<RefreshScreenMessage>(this, msg => Dispatcher.BeginInvoke(new Action(() => Utils.InvalidateAll(MainWindow))));

            MainWindow = new RootWindow();
            MainWindow.Show();
            // The handle is read after Show because before it the window has no native handle and
            // Handle gives zero.
            Locator.Get<InstallerContext>().Hwnd = new WindowInteropHelper(MainWindow).Handle;

            // OnDetectComplete waits for the window's UILoadedMessage before it navigates.
            Locator.Get<inFlowBootstrapperApplication>().Engine.Detect();
        }

        private void OnGetBackupFilePathMessage(GetBackupFilePathMessage message)
        {
            Dispatcher.Invoke(() =>
            {
                var dialog = new SaveFileDialog { Filter = "inFlow backup (*.ifz)|*.ifz", DefaultExt = ".ifz" };
                // On Cancel, or when the dialog is closed, the callback is never called.
                if (dialog.ShowDialog(MainWindow) == true)
                {
                    message.Content(dialog.FileName);
                }
            });
        }
    }
}
