using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace Intel.Deployment.Bootstrapper
{
    public static class Helper
    {
        /// <summary>
        /// Opens a link or a file with its program; a failure is shown over the window.
        /// </summary>
        public static void LaunchUrl(string url, Window window)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                MessageBox.Show(window, e.Message, window.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread: now when called there, else by Invoke.
        /// </summary>
        public static void CheckAndInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
