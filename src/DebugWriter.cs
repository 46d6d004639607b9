using System;
using System.IO;

namespace WPF_smartprinter
{
    /// <summary>
    /// Appends error lines with their time to debug.log in the program's data folder.
    /// </summary>
    public class DebugWriter
    {
        private readonly string sLogFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\debug.log";

        public void WriteDebugLine(string sLine)
        {
            try
            {
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sLine + Environment.NewLine);
            }
            catch { }
        }
    }
}
