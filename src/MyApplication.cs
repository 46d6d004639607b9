using System;
using System.Windows.Threading;

namespace WPF_smartprinter
{
    public static class MyApplication
    {
        /// <summary>
        /// Lets the dispatcher process all pending work down to background priority, so that a
        /// rebuilt list has rendered before its visual tree is walked.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
