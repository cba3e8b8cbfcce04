using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using Renrenex.InFlow.InstallerUI.InFlowInstallerService;

namespace Renrenex.InFlow.InstallerUI
{
    public class NavigateMessage : MessageBase
    {
        public NavigateMessage(Screens screen)
        {
            Screen = screen;
        }

        public Screens Screen { get; private set; }
    }

    public class StartInstallMessage : GenericMessage<InstallOption>
    {
        public StartInstallMessage(InstallOption installOption) : base(installOption)
        {
        }
    }

    public class ScreenChangedMessage : GenericMessage<Screens>
    {
        public ScreenChangedMessage(Screens screen) : base(screen)
        {
        }
    }

    /// <summary>
    /// Sent while the window closes; a receiver may veto by setting Cancel.
    /// </summary>
    public class RequestCloseApplicationMessage : GenericMessage<CancelEventArgs>
    {
        public RequestCloseApplicationMessage(CancelEventArgs args) : base(args)
        {
        }
    }

    /// <summary>
    /// Asks the UI for a backup file path; the content is called with the chosen path.
    /// </summary>
    public class GetBackupFilePathMessage : GenericMessage<Action<string>>
    {
        public GetBackupFilePathMessage(Action<string> callback) : base(callback)
        {
        }
    }

    public class UILoadedMessage : MessageBase
    {
    }

    public class CancelSetupMessage : MessageBase
    {
    }

    public class ApplicationClosingMessage : MessageBase
    {
    }

    public class NavigateBackMessage : MessageBase
    {
    }

    public class CloseApplicationMessage : MessageBase
    {
    }

    public class RefreshScreenMessage : MessageBase
    {
    }
}
