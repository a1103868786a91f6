using Microsoft.Win32;
using System;
using System.Windows;

namespace uMark_Video
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// catch unhandled exceptions and write them to a log file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The log gets the full exception text, including the stack trace, while the user sees
            // only the message.
            Common.WriteLog("Exception:" + e.Exception.ToString());

            MessageBox.Show("There was an error - " + e.Exception.Message,
            "uMark", MessageBoxButton.OK, MessageBoxImage.Hand);
            // Marking the exception handled keeps the application running; without it WPF would
            // end the process after this handler returns.
            e.Handled = true;
        }
    }
}
