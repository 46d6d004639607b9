/*
 * Handles an external print request: the command-line argument is split on '&' into a file
 * location and a material number, and installed printers whose driver name matches one of several
 * model substrings are listed in listBox1. An http link is first downloaded into a local OK
 * folder; any other value is used as a local path. With exactly one matching printer the job is
 * sent at once; otherwise the window is shown so the user can pick one and press OK. Send reads
 * the driver version through ssdal, loads per-model and per-material settings from a local SQL CE
 * database, pushes them to the driver and then starts the external print program with the file.
 * The constructor must set listBox1, searchInstalledDrivers, connDB and sPathSave before Send
 * runs, because Send, GetDriver and GetSettings rely on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Resources;
using System.Net;
using System.Data.SqlServerCe;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;

using System.Drawing.Printing;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaktionslogik für ExternStart.xaml
    /// </summary>
    public partial class ExternStart : Window
    {
        /// <summary>
        /// Created in the constructor but not opened; GetSettings opens it for each lookup and
        /// closes it again in its finally block.
        /// </summary>
        private SqlCeConnection connDB;
        /// <summary>
        /// Kept after the constructor's scan so that GetDriver can run the same Win32_Printer query
        /// again.
        /// </summary>
        private ManagementObjectSearcher searchInstalledDrivers;
        private string sDriver = string.Empty;
        /// <summary>
        /// Normalised major.minor.build form of sDriver, which the TP298 driver calls receive. Each
        /// part goes through Int32 and back, so leading zeros drop: 07.03.012 becomes 7.3.12.
        /// </summary>
        private string sDriverVersionSettings = string.Empty;
        /// <summary>
        /// Points at Settings.sdf under the common application data folder, the database that
        /// GetSettings queries.
        /// </summary>
        private string sDBConn = @"Data Source=" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\Settings.sdf;Persist Security Info=False;";
        private string sArgument = string.Empty;
        private string sLink = string.Empty;
        private string sMaterial = string.Empty;
        private string sPrinter = string.Empty;
        /// <summary>
        /// Culture name chosen by LoadSettings; it stays empty if settings.ini cannot be read, and
        /// an empty name gives the invariant culture.
        /// </summary>
        private string sLocale = string.Empty;
        /// <summary>
        /// File handed to the print program: the downloaded copy for links, or the argument itself
        /// for local paths.
        /// </summary>
        private string sPathSave = string.Empty;
        /// <summary>
        /// Model key from HelperClass.GetType; it selects the database row and decides which
        /// driver-setting calls run.
        /// </summary>
        private string sPrinterType = string.Empty;
        /// <summary>
        /// ssdal is configured once in the constructor and only its Arguments change per call;
        /// smartScript is rebuilt on every send.
        /// </summary>
        private ProcessStartInfo ssdal, smartScript;
        /// <summary>
        /// Holds the last row GetSettings read; null means no row matched.
        /// </summary>
        private Settings labelSettings;

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private IntPtr handle;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public ExternStart()
        {
            InitializeComponent();

            // Stays hidden while the constructor works, so the window appears only when the user
            // has to choose a printer.
            this.Hide();

            LoadSettings();
            Thread.CurrentThread.CurrentCulture = new CultureInfo(sLocale);

            ssdal = new ProcessStartInfo();
            ssdal.FileName = "ssdal.exe";
            // Shell execution has to be off for RedirectStandardOutput to work, and Send reads the
            // tool's output line by line.
            ssdal.UseShellExecute = false;
            ssdal.RedirectStandardOutput = true;
            ssdal.CreateNoWindow = true;
            ssdal.WindowStyle = ProcessWindowStyle.Hidden;

            sArgument = App.mArgs;

            string[] sParts = null;
            try
            {
                // For "a&b", sParts[0] is the file location and sParts[1] the material number. A
                // null argument throws here and lands in the catch.
                sParts = sArgument.Split('&');

                if (sParts[0].Contains("oblerio.com") || sParts[0].Contains("172.16."))
                    sLink = "http://" + sParts[0].Split(':')[1];
                else
                    sLink = sParts[0].Replace("smartscript:", "");
            }
            catch
            {
                // Leaves the constructor early, so the printer list, connection and save path are
                // never set up.
                MessageBox.Show(sLink);
                return;
            }

            // Links go through a download into the OK folder; anything else is treated as a file
            // that already exists locally.
            if (IsLink(sLink))
            {
                try
                {
                    // With no '&' in the argument this index throws, and the catch below shuts the
                    // application down.
                    sMaterial = sParts[1];

                    searchInstalledDrivers = new ManagementObjectSearcher("Select * From Win32_Printer");

                    foreach (ManagementObject moDriverInfo in searchInstalledDrivers.Get())
                    {
                        // Matching is by substring of the driver name, while the list shows the
                        // printer's own Name, which GetDriver later maps back to the driver.
                        if (moDriverInfo["DriverName"].ToString().Contains("smartPrinter") ||
                            moDriverInfo["DriverName"].ToString().Contains("343") ||
                            moDriverInfo["DriverName"].ToString().Contains("A4+") ||
                            moDriverInfo["DriverName"].ToString().Contains("Rhino") ||
                            moDriverInfo["DriverName"].ToString().Contains("PL300"))
                        {
                            listBox1.Items.Add(moDriverInfo["Name"].ToString());
                        }
                    }

                }
                catch
                {
                    MessageBox.Show("Link nicht korrekt!");
                    Application.Current.Shutdown();
                    // Shutdown does not end the constructor, so return is needed to keep the
                    // download step from running.
                    return;
                }

                try
                {
                    string sTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\OK";
                    if (!System.IO.Directory.Exists(sTempFolder)) System.IO.Directory.CreateDirectory(sTempFolder);
                    string[] temp = sLink.Split('/');
                    // The last '/' segment of the URL becomes the local file name.
                    string filename = Path.GetFileName(temp[temp.Length - 1]);

                    sPathSave = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\OK\" + filename;

                    // Compares the resolved parent folder of the target with the OK folder,
                    // ignoring case and a trailing separator. A name that resolves to another
                    // folder, such as one containing "..", is rejected before any download.
                    if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(sPathSave)), Path.GetFullPath(sTempFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Invalid file name: " + filename);

                    DownloadFile(sLink, sPathSave);

                    connDB = new SqlCeConnection(sDBConn);

                    // Exactly one candidate is sent straight away; with none or several the window
                    // is shown. With none, pressing OK prints without a device argument.
                    if (listBox1.Items.Count == 1)
                    {
                        listBox1.SelectedIndex = 0;
                        Send();
                    }
                    else
                        this.Show();

                }
                catch (Exception e)
                {
                    // Catches errors from folder creation, the path check, the download and an
                    // automatic Send alike, then shuts down.
                    MessageBox.Show("File does not exist! Message:" + e.Message);
                    Application.Current.Shutdown();
                }


            }

            else
            {
                try
                {
                    sMaterial = sParts[1];

                    searchInstalledDrivers = new ManagementObjectSearcher("Select * From Win32_Printer");

                    foreach (ManagementObject moDriverInfo in searchInstalledDrivers.Get())
                    {
                        if (moDriverInfo["DriverName"].ToString().Contains("smartPrinter") ||
                            moDriverInfo["DriverName"].ToString().Contains("343") ||
                            moDriverInfo["DriverName"].ToString().Contains("A4+") ||
                            moDriverInfo["DriverName"].ToString().Contains("Rhino") ||
                            moDriverInfo["DriverName"].ToString().Contains("PL300"))
                        {
                            listBox1.Items.Add(moDriverInfo["Name"].ToString());
                        }
                    }

                }
                catch
                {
                    MessageBox.Show("Pfad nicht korrekt!");
                    Application.Current.Shutdown();
                    return;
                }

                try
                {
                    string sTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\OK";
                    if (!System.IO.Directory.Exists(sTempFolder)) System.IO.Directory.CreateDirectory(sTempFolder);
                    // No copy is made here; the print program receives the given path directly.
                    sPathSave = sLink;

                    connDB = new SqlCeConnection(sDBConn);

                    if (listBox1.Items.Count == 1)
                    {
                        listBox1.SelectedIndex = 0;
                        Send();
                    }
                    else
                        this.Show();

                }
                catch (Exception e)
                {
                    MessageBox.Show("File does not exist! Message:" + e.Message);
                    Application.Current.Shutdown();
                }
            }

        }

        /// <summary>
        /// download file to the given path
        /// </summary>
        private void DownloadFile(string sUrl, string sSave)
        {
            using (WebClient client = new WebClient())
            {
                // Passes the user's default network credentials to the proxy, so downloads also
                // work through an authenticating proxy.
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                client.DownloadFile(sUrl, sSave);
            }
        }

        /// <summary>
        /// Has three outcomes: ask for a selection, print on the chosen printer after applying its
        /// settings, or print without a device when the list is empty. Every path that starts the
        /// print program also shuts the application down.
        /// </summary>
        private void Send()
        {
            try
            {

                // With entries but no selection, the user gets a prompt and the window stays open.
                if (listBox1.SelectedIndex == -1 && listBox1.Items.Count > 0)
                    MessageBox.Show("Please select a printer first!");

                else if (listBox1.Items.Count > 0)
                {
                    sPrinter = listBox1.Items[listBox1.SelectedIndex].ToString();
                    // GetDriver turns the printer name into its driver name, which
                    // HelperClass.GetType then maps to a model key.
                    sPrinterType = HelperClass.GetType(GetDriver(sPrinter));

                    ssdal.Arguments = "/p \"" + sPrinter + "\" version";
                    try
                    {
                        using (Process process = Process.Start(ssdal))
                        {
                            using (StreamReader reader = process.StandardOutput)
                            {
                                // The version sits on the fifth output line, and the text after
                                // its first colon is kept. Fewer lines leave result null, which
                                // throws into the inner catch below.
                                string result = reader.ReadLine();
                                result = reader.ReadLine();
                                result = reader.ReadLine();
                                result = reader.ReadLine();
                                result = reader.ReadLine();

                                sDriver = result.Split(':')[1].Trim();
                            }

                            // For "3.12.0" this gives major 3, minor 12 and build 0; fewer than
                            // three parts or a non-number throws into the same catch.
                            string[] sVersionParts = sDriver.Split('.');
                            Int32 iMajor = Convert.ToInt32(sVersionParts[0]);
                            Int32 iMinor = Convert.ToInt32(sVersionParts[1]);
                            Int32 iBuild = Convert.ToInt32(sVersionParts[2]);

                            sDriverVersionSettings = iMajor.ToString() + "." + iMinor.ToString() + "." + iBuild.ToString();

                        }
                    }
                    catch
                    {
                        // A failed version query does not stop printing; sDriverVersionSettings
                        // keeps its earlier value, empty on the first call.
                        MessageBox.Show("SSDAL Aufruf fehlgeschlagen!");
                    }

                    // Printer names containing either excluded marker skip the database settings
                    // step.
                    if (!sPrinter.Contains("PL300"))
                        if (!sPrinter.Contains("Dymo"))
                            GetSettings();

                    string sSmartScriptPath = HelperClass.GetSmartScriptPath();

                    if (string.IsNullOrEmpty(sSmartScriptPath))
                        MessageBox.Show("No smartScript found. Please start smartScript once!");
                    else
                    {

                        try
                        {
                            smartScript = new ProcessStartInfo();
                            smartScript.FileName = sSmartScriptPath;
                            // Double quotes are stripped from the file path so that it cannot
                            // break the quoted argument.
                            smartScript.Arguments = "--print --text_check --device=\"" + sPrinter + "\" \"" + sPathSave.Replace("\"", "") + "\"";

                            System.Diagnostics.Process smartScriptProcess = new System.Diagnostics.Process();

                            smartScriptProcess.StartInfo = smartScript;
                            smartScriptProcess.Start();
                            handle = smartScriptProcess.MainWindowHandle;
                            SetForegroundWindow(handle);
                        }
                        catch
                        {
                            MessageBox.Show("smartScript Aufruf fehlgeschlagen!" + sSmartScriptPath);
                        }

                        // Runs even if starting the program failed, so the application always ends
                        // after a print attempt.
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    string sSmartScriptPath = HelperClass.GetSmartScriptPath();

                    if (string.IsNullOrEmpty(sSmartScriptPath))
                        MessageBox.Show("No smartScript found. Please start smartScript once!");
                    else
                    {
                        smartScript = new ProcessStartInfo();
                        smartScript.FileName = sSmartScriptPath;
                        // The list is empty, so no --device option is passed.
                        smartScript.Arguments = "--print --text_check \"" + sPathSave.Replace("\"", "") + "\"";

                        System.Diagnostics.Process.Start(smartScript);
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches errors from GetSettings, such as a failed database open or a bad
                // conversion, and shows them with the stack trace.
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
        }

        private void btnSelectPrinterOK_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        /// <summary>
        /// Runs the printer query again and returns the driver of the last printer whose Name
        /// equals sPrinterName, or an empty string if none does.
        /// </summary>
        private string GetDriver(string sPrinterName)
        {
            string sDriverName = string.Empty;

            foreach (ManagementObject queryObj in searchInstalledDrivers.Get())
            {
                if (queryObj["Name"].ToString() == sPrinterName)
                {
                    sDriverName = queryObj["DriverName"].ToString();
                }
            }
            return sDriverName;
        }

        /// <summary>
        /// auslesen der ini-Datei settings.ini
        /// </summary>
        private void LoadSettings()
        {
            // Reads the first four lines of settings.ini in order. Any error, such as a missing
            // file, a short line or a non-number, is swallowed and leaves sLocale empty.
            try
            {
                string FileData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\settings.ini";
                {
                    StreamReader reader = new StreamReader(FileData);
                    string sSelectedLocal = reader.ReadLine();
                    sSelectedLocal = sSelectedLocal.Remove(0, 11);

                    string sLanguage = reader.ReadLine();
                    // Each value comes after a fixed-length prefix that Remove cuts off;
                    // Convert.ToInt32 throws on a non-numeric rest, which ends in the empty catch.
                    int iLanguage = Convert.ToInt32(sLanguage.Remove(0, 13));

                    string sCountryID = reader.ReadLine();
                    int iCountryID = Convert.ToInt32(sCountryID.Remove(0, 13));

                    string sFirstStart = reader.ReadLine();
                    int iFirstStart = Convert.ToInt32(sFirstStart.Remove(0, 14));

                    reader.Close();

                    // A first-start flag of 1 uses the UI culture and ignores the language code.
                    if (iFirstStart == 1)
                    {
                        CultureInfo CI = Thread.CurrentThread.CurrentUICulture;
                        sLocale = CI.Name;
                    }
                    else
                    {
                        switch (iLanguage)
                        {
                            case 1:
                                sLocale = "de-DE";
                                break;
                            case 2:
                                sLocale = "en-GB";
                                break;
                            case 3:
                                sLocale = "fr-FR";
                                break;
                            case 4:
                                sLocale = "it-IT";
                                break;
                            case 9:
                                sLocale = "pl-PL";
                                break;
                            case 29:
                                sLocale = "tr-TR";
                                break;
                            // Codes not listed, for example 5, fall back to the current thread
                            // culture.
                            default:
                                sLocale = Thread.CurrentThread.CurrentCulture.Name;
                                break;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left mouse button anywhere on it.
            this.DragMove();
        }

        /// <summary>
        /// Looks up the row for the current model and material and passes it to SendSettings. TP345
        /// uses the TP343 rows, and an empty model key skips the query entirely.
        /// </summary>
        public void GetSettings()
        {
            SqlCeCommand command = new SqlCeCommand();
            command.CommandText = "SELECT [File], Versatz_H, Versatz_V, Heat, V_Offset FROM Settings WHERE (Drucker = @Drucker) AND (ArtNo = @Material)";

            command.Parameters.Add("@Drucker", SqlDbType.NVarChar);
            command.Parameters.Add("@Material", SqlDbType.NVarChar);

            if (sPrinterType == "TP345")
            {
                command.Parameters[0].Value = "TP343";
            }
            else
            {
                command.Parameters[0].Value = sPrinterType;
            }
            // The material is the second part of the launch argument, set in the constructor.
            command.Parameters[1].Value = sMaterial;
            command.Connection = connDB;
            if (connDB.State == ConnectionState.Closed)
                connDB.Open();

            if (!string.IsNullOrEmpty(sPrinterType))
            {
                SqlCeDataReader rdr = command.ExecuteReader();
                try
                {
                    // If several rows match, the last one read wins.
                    while (rdr.Read())
                    {
                        labelSettings = new Settings
                        {
                            sSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\OBLERIO\Printer Settings\settings\" + rdr[0].ToString(),
                            fHorizontal = Convert.ToDouble(rdr[1].ToString()),
                            fVertical = Convert.ToDouble(rdr[2].ToString()),
                            iHeat = Convert.ToInt32(rdr[3].ToString()),
                            bV_Offset = Convert.ToBoolean(rdr[4].ToString())
                        };
                    }
                }
                finally
                {
                    // Runs even when a conversion throws; that exception then reaches Send's outer
                    // catch.
                    rdr.Close();
                    command.Dispose();
                    connDB.Close();
                }

                if (labelSettings == null)
                    MessageBox.Show("No settings found for '" + sMaterial + "'!");
                else
                    SendSettings(labelSettings);
            }
        }

        public void SendSettings(Settings selected)
        {
            try
            {
                // When the file named in the row's File column is missing, a warning dialog
                // replaces the import.
                if (System.IO.File.Exists(selected.sSettings))
                {
                    // Writes the offsets, the locale and the model into the settings file before
                    // ssdal imports it.
                    HelperClass.WriteSDS(selected.sSettings, selected.fHorizontal.ToString(), selected.fVertical.ToString(), sLocale, selected.bV_Offset, sPrinterType);

                    ssdal.Arguments = "/p \"" + sPrinter + "\" settings import \"" + selected.sSettings + "\"";

                    // Waiting here ensures the import has finished before the driver settings
                    // below are changed.
                    using (Process proc = Process.Start(ssdal))
                        proc.WaitForExit();

                    // A zero vertical offset becomes 0.1; this matters only when bV_Offset is
                    // false, because true always sends 0.
                    if (selected.fVertical == 0)
                        selected.fVertical = 0.1;

                    // TP345 uses the TP343 calls; only the TP298 calls also need the normalised
                    // driver version.
                    if (sPrinterType == "TP343" || sPrinterType == "TP345")
                    {
                        if (selected.bV_Offset)
                            TP343_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0);
                        else
                            TP343_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical);

                        TP343_Seagull.SetTemperatur(sPrinter, selected.iHeat);
                    }

                    if (sPrinterType == "TP298")
                    {
                        if (selected.bV_Offset)
                            TP298_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0, sDriverVersionSettings);
                        else
                            TP298_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical, sDriverVersionSettings);

                        TP298_Seagull.SetTemperatur(sPrinter, selected.iHeat, sDriverVersionSettings);
                    }

                    if (sPrinterType == "smartPrinter")
                    {
                        if (selected.bV_Offset)
                            smartPrinter_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0);
                        else
                            smartPrinter_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical);
                        smartPrinter_Seagull.SetTemperatur(sPrinter, selected.iHeat);
                    }
                }
                else
                {
                    MBox box = new MBox("Warning", "File '" + selected.sSettings + "' missing, Import aborted!", "OK");
                    box.ShowDialog();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        protected bool IsLink(string txt)
        {
            var reg = new System.Text.RegularExpressions.Regex(@"http://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return reg.IsMatch(txt);
        }


        #region Click

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the selected printer's name in textBox1.
            textBox1.Text = listBox1.Items[listBox1.SelectedIndex].ToString();
        }

        #endregion

    }
}
