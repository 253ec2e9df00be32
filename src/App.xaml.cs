using GalaSoft.MvvmLight.Threading;
using System.Windows;

namespace ValleVex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        public App()
        {
            // Needed before any CheckBeginInvokeOnUI call; it runs on the UI thread.
            DispatcherHelper.Initialize();

            // An error thrown on the UI thread is logged and shown as a toast, and the program goes on.
            DispatcherUnhandledException += (sender, e) =>
            {
                TesterLog.HandleException(sender, e.Exception);
                e.Handled = true;
            };
        }
    }

}
