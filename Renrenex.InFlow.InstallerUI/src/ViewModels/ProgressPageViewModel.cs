/*
 * View model for the installer's progress page, which keeps the page's status text and percentage
 * in step with the install manager and rotates a line of flavor text every 15 seconds. The
 * constructor picks the install or uninstall flavor-text resource from the context's setup
 * operation and loads it. It then starts the timer-driven rotation, registers for
 * close-application messages and subscribes to the manager's Status and Progress changes. Close
 * requests that arrive while the progress page is current are cancelled, and for install or
 * upgrade the cancel page is shown instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;
using GalaSoft.MvvmLight;
using Nito.KitchenSink.NotifyPropertyChanged;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    class ProgressPageViewModel : RenrenexViewModelBase
    {
        /// <summary>
        /// Position in _flavorTexts of the line now shown; the timer tick advances it and wraps it
        /// to zero.
        /// </summary>
        private int _currentFlavorTextIndex;
        /// <summary>
        /// Lines of the loaded resource in file order, blank lines included.
        /// </summary>
        private List<string> _flavorTexts = new List<string>();
        private int _progressPercent;
        private bool _showFlavorText = true;
        private string _status;
        private string _flavorText;

        /// <summary>
        /// Gets the Context object.
        /// </summary>
        InstallerContext _context
        {
            // Resolved from the locator on every access rather than cached in a field.
            get { return Locator.Get<InstallerContext>(); }
        }

        /// <summary>
        /// Gets the install manager.
        /// </summary>
        InstallManager _installManager
        {
            get { return Locator.Get<InstallManager>(); }
        }

        /// <summary>
        /// The <see cref="ProgressPercent" /> property's name.
        /// </summary>
        public int ProgressPercent
        {
            get
            {
                return _progressPercent;
            }

            set
            {
                // Change notification is raised only when the value actually changes, so repeated
                // updates from the install manager with the same value cause no UI refresh; the
                // other setters follow the same pattern.
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    RaisePropertyChanged("ProgressPercent");
                }
            }
        }

        /// <summary>
        /// The <see cref="Status" /> property's name.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// The <see cref="FlavorText" /> property's name.
        /// </summary>
        public string FlavorText
        {
            get
            {
                return _flavorText;
            }

            set
            {
                if (_flavorText != value)
                {
                    _flavorText = value;
                    RaisePropertyChanged("FlavorText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show flavor text].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show flavor text]; otherwise, false.
        /// </value>
        public bool ShowFlavorText
        {
            get { return _showFlavorText; }
            set
            {
                if (_showFlavorText != value)
                {
                    _showFlavorText = value;
                    RaisePropertyChanged("ShowFlavorText");
                }
            }
        }

        public ProgressPageViewModel()
        {

            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                Status = "Installing inFlow...";
                ProgressPercent = 80;
            }
            else
            {
                // Code runs "for real"

                if (_context.SetupOperation == SetupOperation.Install || _context.SetupOperation == SetupOperation.Upgrade)
                {
                    // Load Install flavor text
                    LoadFlavorTexts("pack://application:,,,/inFlowBootstrapper;component/Resources/InstallFlavorTexts.txt");
                }
                else
                {
                    // Load uninstall flavor text
                    LoadFlavorTexts("pack://application:,,,/inFlowBootstrapper;component/Resources/UninstallFlavorTexts.txt");
                }

                // Set up flavor text timer
                StartFlavorTextRotation();

                MessengerInstance.Register<RequestCloseApplicationMessage>(this, OnRequestCloseApplicationMessage);

                // Each subscription copies one manager property into the matching property here
                // whenever the manager reports a change to it.
                _installManager.SubscribeToPropertyChanged(x => x.Status, x => { Status = x.Status; });
                _installManager.SubscribeToPropertyChanged(x => x.Progress, x => { ProgressPercent = x.Progress; });
                // Copy the current values now so the page shows the manager's state without
                // waiting for its next change.
                Status = _installManager.Status;
                ProgressPercent = _installManager.Progress;
            }
        }

        private void LoadFlavorTexts(string uri)
        {
            // Disposing the reader also closes the resource stream it wraps.
            using (var reader = new StreamReader(Application.GetResourceStream(new Uri(uri)).Stream))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                {
                    _flavorTexts.Add(text);
                }
            }
        }

        private void StartFlavorTextRotation()
        {
            // Rotation always starts at the first line, whichever resource was loaded.
            _currentFlavorTextIndex = 0;

            // A DispatcherTimer raises Tick on the dispatcher thread, so FlavorText can be set
            // there directly.
            var flavorTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(15) };
            flavorTimer.Tick += FlavorTimer_Tick;
            flavorTimer.Start();

            // The resource must hold at least one line, because the first entry is read at once
            // without checking the count.
            FlavorText = _flavorTexts[_currentFlavorTextIndex];
        }

        private void FlavorTimer_Tick(object sender, EventArgs e)
        {
            _currentFlavorTextIndex++;
            // Wraps to the start: with three lines, index 2 becomes 3, which equals the count, so
            // it resets to 0.
            if (_currentFlavorTextIndex >= _flavorTexts.Count)
                _currentFlavorTextIndex = 0;
            FlavorText = _flavorTexts[_currentFlavorTextIndex];
        }

        private void OnRequestCloseApplicationMessage(RequestCloseApplicationMessage message)
        {
            // Close requests on any other screen are left alone and the application may close.
            if (_context.CurrentScreen == Screens.ProgressPage)
            {
                // Setting Cancel on the message content blocks the close for every setup operation
                // while this page is current.
                message.Content.Cancel = true;

                // Any operation other than Uninstall, such as Install or Upgrade, leads to the
                // cancel page.
                if (_context.SetupOperation != SetupOperation.Uninstall)
                {
                    //If this is part of install or upgrade, then show Cannot Cancel page.
                    //If this is an uninstall, then allow cancesl without navigating elsewhere.
                    MessengerInstance.Send(new NavigateMessage(Screens.CancelPage));
                }
            }
        }
    }
}
