/*
 * Starts the WPF application from its own Main and picks the first window: a run with an argument
 * opens ExternStart.xaml directly, while a run without one opens MainWindow.xaml only in the first
 * instance and shuts any later instance down.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Microsoft.Shell;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key given to SingleInstance to detect an already running instance; every instance must
        /// use the same key.
        /// </summary>
        private const string Unique = "OBLERIO Printer Settings";
        public static string mArgs = null;

        [STAThread]
        public static void Main()
        {
            var application = new App();
            try
            {
                application.InitializeComponent();
                application.Run();
            }
            catch { }
            SingleInstance<App>.Cleanup();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Only the first argument is kept, and a run with an argument skips the
            // single-instance check entirely.
            if (e.Args.Length != 0)
                mArgs = e.Args[0];

            //Korrektur Aufruf mit Parameter
            if (!string.IsNullOrEmpty(mArgs))
            {
                StartupUri = new Uri("ExternStart.xaml", UriKind.Relative);
            }
            // Multiple instance check
            else if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                Shutdown();
            }
        }

        #region ISingleInstanceApp Members
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Always reports success; arguments from another instance are not acted on.
            return true;
        }
        #endregion
    }

}
