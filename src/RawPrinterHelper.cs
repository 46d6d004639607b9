/*
 * Wraps the Windows spooler calls in winspool.drv to send bytes to a printer unchanged.
 * SendStringToPrinter opens the printer by name and starts a level-1 document of type RAW, so the
 * spooler does not render it. It then writes all bytes on one page and ends the page, the document
 * and the printer handle. Each closing call runs only when its opening call succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace WPF_smartprinter
{
    /// <summary>
    /// Sends printer commands unchanged to the printer as one RAW print job.
    /// </summary>
    public class RawPrinterHelper
    {
        /// <summary>
        /// The sequential Unicode layout mirrors DOC_INFO_1, the structure that StartDocPrinter
        /// expects at level 1; as a class, it is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        /// <summary>
        /// pd is passed as IntPtr.Zero below, which opens the printer with default access.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter(string src, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Returns the print job ID, or 0 on failure.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Sends the text as ANSI bytes; returns false when the printer cannot be opened or the
        /// job is not written completely.
        /// </summary>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            byte[] bytes = System.Text.Encoding.Default.GetBytes(szString);
            IntPtr hPrinter;
            int dwWritten = 0;
            bool bSuccess = false;

            if (OpenPrinter(szPrinterName, out hPrinter, IntPtr.Zero))
            {
                // pOutputFile stays null, so the job goes to the printer's port rather than to a
                // file.
                DOCINFO di = new DOCINFO() { pDocName = "Printer Settings", pDataType = "RAW" };
                if (StartDocPrinter(hPrinter, 1, di) != 0)
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // A partial write counts as failure: 100 bytes with dwWritten at 60 gives
                        // false, though the page and document are still ended.
                        bSuccess = WritePrinter(hPrinter, bytes, bytes.Length, out dwWritten) && dwWritten == bytes.Length;
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            return bSuccess;
        }
    }
}
