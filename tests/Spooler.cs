using System;
using System.IO;
using System.Runtime.InteropServices;

// The driver patches keep their state in static fields and the stand-in counts the handles of
// the whole run, so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WPF_smartprinter.Tests
{
    /// <summary>
    /// The printers of the print-spooler stand-in (stubs/winspool): one folder for the whole run.
    /// </summary>
    static class Spooler
    {
        [DllImport("winspool.drv")]
        private static extern void winspool_folder(string path);

        [DllImport("winspool.drv", EntryPoint = "winspool_open_handles")]
        public static extern int OpenHandles();

        private static readonly string folder = Directory.CreateTempSubdirectory("spooler").FullName;

        static Spooler()
        {
            winspool_folder(folder);
        }

        /// <summary>A printer whose stored block is filled with 0xAA, with the marker at each position.</summary>
        public static string Printer(string name, byte[] marker, params int[] positions)
        {
            byte[] block = new byte[400];
            Array.Fill(block, (byte)0xAA);
            foreach (int position in positions)
                marker.CopyTo(block, position);
            File.WriteAllBytes(Path.Combine(folder, name + ".cfg"), block);
            return name;
        }

        public static byte[] Block(string name)
        {
            return File.ReadAllBytes(Path.Combine(folder, name + ".cfg"));
        }

        public static byte[] Raw(string name)
        {
            string path = Path.Combine(folder, name + ".raw");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
