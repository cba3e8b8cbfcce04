using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Nito.KitchenSink.NotifyPropertyChanged;
using Renrenex.InFlow.InstallerUI.ViewModels;

namespace Renrenex.InFlow.InstallerUI.Views
{
    /// <summary>
    /// Shows the page of the view model's current screen; a page is made when first shown.
    /// </summary>
    public partial class RootWindow : Window
    {
        private readonly ScreenProvider _screenProvider = new ScreenProvider();

        public RootWindow()
        {
            InitializeComponent();

            ((RootWindowViewModel)DataContext).SubscribeToPropertyChanged(x => x.CurrentScreen, x =>
            {
                if (x.CurrentScreen.HasValue)
                {
                    PageFrame.Navigate(_screenProvider[x.CurrentScreen.Value]);
                }
            });
            // The wizard moves by its own commands only, so the frame keeps no history.
            PageFrame.Navigated += (s, e) => PageFrame.RemoveBackEntry();
            Closing += OnClosing;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            Messenger.Default.Send(new RequestCloseApplicationMessage(e));
            if (!e.Cancel)
            {
                Messenger.Default.Send(new ApplicationClosingMessage());
            }
        }
    }
}
