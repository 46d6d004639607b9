/*
 * Keeps one copy of the WPF application running per user and hands a later launch's arguments to
 * it. InitializeAsFirstInstance names a mutex and a pipe after uniqueName plus the user name. The
 * process that creates the mutex listens on the pipe from a background thread, and any later one
 * writes its arguments there, joined by newlines. The listener splits them back and posts them to
 * the application on its dispatcher. channelName is shared static state, so
 * InitializeAsFirstInstance must run before either end of the pipe is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages named by NativeMethods.MessageHandler.
    /// </summary>
    public enum WM
    {
        NULL = 0x0000
    }

    /// <summary>
    /// Implemented by the application class; the listener calls it on the UI thread and ignores the
    /// returned bool.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// A named mutex decides the first instance. A later instance hands its command-line
    /// arguments through a named pipe to the first, which passes them to
    /// SignalExternalCommandLineArgs on its dispatcher.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string channelName;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // With uniqueName "App" and user "my user", the mutex is named "Appmy user" and the
            // pipe "Appmy_user".
            string applicationIdentifier = uniqueName + Environment.UserName;
            channelName = applicationIdentifier.Replace(' ', '_');
            bool firstInstance;
            // firstInstance is true only when this call created the mutex; the static field keeps
            // the mutex alive until Cleanup.
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);

            IList<string> commandLineArgs = NativeMethods.CommandLineToArgvW(Environment.CommandLine);
            if (firstInstance)
                new Thread(ListenForArguments) { IsBackground = true }.Start();
            else
                SignalFirstInstance(commandLineArgs);
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    // Waits at most 2000 ms for the listener; a timeout or any other failure is
                    // swallowed below.
                    client.Connect(2000);
                    using (StreamWriter writer = new StreamWriter(client))
                        writer.Write(string.Join("\n", args));
                }
            }
            catch (Exception)
            {
                // The first instance is closing: this one shuts down all the same.
            }
        }

        private static void ListenForArguments()
        {
            while (true)
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    // ReadToEnd returns once the client disposes its writer; an empty argument
                    // list arrives as one empty string.
                    string[] args = new StreamReader(server).ReadToEnd().Split('\n');
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => ((TApplication)Application.Current).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
