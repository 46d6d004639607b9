/*
 * Thin P/Invoke wrappers around the shell32 function that splits a command line into arguments and
 * the kernel32 function that frees the memory it returns. A delegate type for window-message
 * handlers is declared alongside them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.Shell
{
    /// <summary>
    /// Skips the runtime security stack walk on calls into these native functions.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                // The native call allocates one block that holds the pointer array and the
                // strings, and it must be released with LocalFree.
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                string[] args = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    // Each entry lies one pointer size further on, for example at an offset of 16
                    // bytes for i = 2 in a 64-bit process.
                    IntPtr argPtr = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    args[i] = Marshal.PtrToStringUni(argPtr);
                }
                return args;
            }
            finally
            {
                // Runs even when the call failed and argv is still zero.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
