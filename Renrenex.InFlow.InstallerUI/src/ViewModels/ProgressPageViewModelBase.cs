/*
 * Shared base for progress-page view models. It exposes progress value, status and message for
 * binding, and keeps the first two in step with InstallManager. It also tracks the screen
 * currently shown from messenger broadcasts, and passes close-application requests to each
 * subclass's handler.
 */
using System;
using System.Text;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    abstract class ProgressPageViewModelBase : RenrenexViewModelBase
    {
        #region Constants

        protected const string CancellingString = "Cancelling operation...";

        #endregion

        #region Public Properties

        public int ProgressBarValue
        {
            get { return _progressBarValue; }
            set { _progressBarValue = value; RaisePropertyChanged("ProgressBarValue"); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }

        public string Message
        {
            get { return _message; }
            // Unlike the other two setters, this one raises a change only when the text differs.
            set { if (_message != value) { _message = value; RaisePropertyChanged("Message"); } }
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// Set by the ScreenChangedMessage handler registered in the constructor, so subclasses can
        /// check which screen is showing.
        /// </summary>
        protected Screens _currentScreen;

        #endregion

        #region Private Fields

        private string _status = string.Empty;
        private int _progressBarValue;
        private string _message;

        #endregion

        #region Constructor

        public ProgressPageViewModelBase()
        {
            // In the designer, sample values are shown and no messenger or InstallManager hookups
            // are made.
            if (IsInDesignModeStatic)
            {
                Status = "Testing status";
                ProgressBarValue = 45;
                return;
            }

            MessengerInstance.Register<ScreenChangedMessage>(this, (msg) => { _currentScreen = msg.Content; });
            MessengerInstance.Register<RequestCloseApplicationMessage>(this, OnRequestCloseApplicationMessage);

            // Subscribing before copying the current values means an update that arrives in
            // between is not lost. The copy then covers state that was set before this view model
            // existed.
            InstallManager.Instance.Subscribe(x => x.Status, (status) => { Status = status; });
            InstallManager.Instance.Subscribe(x => x.Progress, (progress) => { ProgressBarValue = progress; });

            Status = InstallManager.Instance.Status;
            ProgressBarValue = InstallManager.Instance.Progress;
        }

        #endregion

        #region Protected Methods

        protected abstract void OnRequestCloseApplicationMessage(RequestCloseApplicationMessage message);

        /// <summary>
        /// Returns a full HTML page whose Flash object fills the page. youtubeId is inserted
        /// unchanged into both the data and movie URLs, and script access is set to never.
        /// </summary>
        protected string GetYouTubeVideoPlayerHTML(string youtubeId)
        {
            StringBuilder html = new StringBuilder();

            html.Append("<html>");
            html.Append("    <head>");
            html.Append("        <meta name=\"viewport\" content=\"width=device-width; height=device-height;\">");
            html.Append("    </head>");
            html.Append("    <body marginheight=\"0\" marginwidth=\"0\" leftmargin=\"0\" topmargin=\"0\" style=\"overflow-y: hidden\">");
            html.Append("        <object type=\"application/x-shockwave-flash\" width=\"100%\" height=\"100%\" data=\"http://www.product-videos.example/Redirect/" + youtubeId + "\">");
            html.Append("            <param name=\"movie\" value=\"http://www.product-videos.example/Redirect/" + youtubeId + "\" />");
            html.Append("            <param name=\"allowFullScreen\" value=\"true\" />");
            html.Append("            <param name=\"allowscriptaccess\" value=\"never\" />");
            html.Append("            <p>You need Flash player 9+ to view this video</p>");
            html.Append("        </object>");
            html.Append("    </body>");
            html.Append("</html>");            

            return html.ToString();
        }

        #endregion
    }
}
