/*
 * Shows the installed label printers, loads their label settings from a SQL Server Compact
 * database and sends a chosen setting to the selected printer. The constructor reads the last sent
 * article number from last.txt and, when HelperClass.CheckNEW says so, swaps in a new database
 * file and carries data across from the old one. It then reads the language from settings.ini,
 * localizes the window and lists every printer whose driver name matches one of several patterns.
 * Selecting a printer runs ssdal.exe to read the driver version and port, works out the printer
 * type, and fills Model.SettingsList through GetFavorites, GetSettings and LoadOwnSettings.
 * Selecting a row calls SendSettings, which imports the settings file through ssdal.exe, applies
 * offset and heat through a per-type helper class, and records the article number. These methods
 * share connDB, sPrinter, sPrinterType, sLocale, iLanguage_ID and ssdal, so a printer must be
 * selected before anything is loaded or sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Data.SqlServerCe;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Windows.Threading;

namespace WPF_smartprinter
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>   
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A single start description is reused for every ssdal.exe call, and only Arguments
        /// changes between calls. Standard output is redirected so the version and port lines can
        /// be read. The constructor creates it after filling the printer list, before the selection
        /// handlers are attached.
        /// </summary>
        private ProcessStartInfo ssdal;
        /// <summary>
        /// Points at the active database under the common application data folder. After a
        /// migration this same path names the newly moved-in file.
        /// </summary>
        private string sDBConn = "Data Source=" + System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings.sdf;" + "Persist Security Info=False;";
        /// <summary>
        /// Names the renamed previous database, which is opened only while data is carried over
        /// during migration.
        /// </summary>
        private string sDBConnOLD = "Data Source=" + System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_OLD.sdf;" + "Persist Security Info=False;";
        /// <summary>
        /// Shared by every query here and handed to the dialogs. Queries open it when it is closed
        /// and leave it open afterwards.
        /// </summary>
        private SqlCeConnection connDB;
        private SqlCeConnection connDBOLD;
        /// <summary>
        /// Article number of the last setting sent, kept in last.txt. It is null when the file was
        /// just created or is empty, and "0" when reading fails. While it is null or empty, the
        /// resend after the offsets dialog is skipped.
        /// </summary>
        private string lastSendedArtNo = null;

        /// <summary>
        /// Printer name with the two leading display spaces trimmed off. It is used in every
        /// ssdal.exe argument and in every helper call.
        /// </summary>
        private string sPrinter;        
        private ObservableCollection<printerItem> listPrinter = new ObservableCollection<printerItem>();

        /// <summary>
        /// Static so the RM property can hand it to other windows. GlobalizeApp recreates it on
        /// each language change.
        /// </summary>
        private static ResourceManager rm;        
        /// <summary>
        /// Folder holding the file-based resources named "resource". It is also passed to the
        /// dialogs so they load the same strings.
        /// </summary>
        private string strResourcesPath = AppDomain.CurrentDomain.BaseDirectory + "\\languages";
        private CultureInfo objCI;
        /// <summary>
        /// Culture name that SetCulture applies. It is also handed to WriteSDS and to the dialogs,
        /// so it must be set before either is used.
        /// </summary>
        private string sLocale = string.Empty;
        private string sSettingsPath = string.Empty;
        private string sLanguage = string.Empty;
        /// <summary>
        /// Filled from the first line of the ssdal version output and shown by the Info dialog. It
        /// is null until a printer has been selected.
        /// </summary>
        private string sDALVersion;
        private string sOS;
        private string sDriver;
        /// <summary>
        /// Driver version rebuilt as "major.minor" or "major.minor.build". Only the TP298 helper
        /// calls receive it.
        /// </summary>
        private string sDriverVersionSettings;
        private string sPort;
        /// <summary>
        /// Printer type derived by HelperClass.GetType from the driver name. While it is null or
        /// empty, GetFavorites and GetSettings load no rows.
        /// </summary>
        private string sPrinterType;
        /// <summary>
        /// Panel of group expanders, captured on the first Expander_Expanded. It stays null until a
        /// group has been expanded.
        /// </summary>
        private StackPanel tmpStack;
        /// <summary>
        /// Position within tmpStack of the group expanded last. It is used to reopen that group
        /// after the list is reloaded.
        /// </summary>
        private int iSelectedExpander = 0;      
        /// <summary>
        /// Starts at 1 so the first tab change, raised when LoadSettings selects the saved language
        /// tab, switches nothing. Trace: the first event finds 1 &lt; 1 false and drops the counter
        /// to 0; the next event finds 0 &lt; 1 true and switches language. Every later event also
        /// switches, because the counter keeps going down.
        /// </summary>
        private int iCountTab=1;
        private int iLanguage_ID = 0;
        private int iCountry_ID = 0;
        private string sDriverWindow = string.Empty;
        private string sMessageNoDriverText = string.Empty;
        private string sMessageNoDriverCaption = string.Empty;
        private string sMessageNoDriverButton = string.Empty;
        private string sMessageImportOKText = String.Empty;
        private string sMessageImportOKCaption = String.Empty;
        private string sMessageImportOKButton = String.Empty;
        private string sMessageExportOKText = String.Empty;
        private string sMessageUpdateYesText = String.Empty;
        private string sMessageUpdateNoText = String.Empty;
        private string sMessageUpdateNewVersionText = String.Empty;
        private string sMessageUpdateActualVersionText = String.Empty;
        private string sButtonOKText = String.Empty;
        private string sButtonCancelText = String.Empty;
        private string sFavoriten = String.Empty;

        /// <summary>
        /// Overwritten for every matching printer, so it holds the status of the last one
        /// enumerated.
        /// </summary>
        private int iPrinterStatus;
        private SaveFileDialog saveFileDialog1;
        /// <summary>
        /// Kept so GetDriver can run the same printer query again later.
        /// </summary>
        private ManagementObjectSearcher searchInstalledDrivers;
        /// <summary>
        /// User settings holding the Autosensing and Favorit menu states. Both are saved as soon as
        /// the menu items change.
        /// </summary>
        WPF_smartprinter.Properties.Settings Sett;
        private StreamReader readLast;

        public DebugWriter debugWrite = new DebugWriter();

        /// <summary>
        /// Set by LoadOwnSettings and decides whether the edit-own menu item is enabled.
        /// </summary>
        private bool bOwnExist = false;

        /// <summary>
        /// Entry whose article number matches lastSendedArtNo. It is found again after the offsets
        /// dialog so it can be resent.
        /// </summary>
        private Settings lastSended = null;

        /// <summary>
        /// The constructor runs in a fixed order: open the database and read last.txt, migrate if
        /// needed, set the data context, load and apply the language, list the printers and prepare
        /// ssdal. Only then are the selection handlers attached. A failure in the outer part shows
        /// the message and skips everything after it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            try
            {
                // Window_Loaded later moves the window to 50 and centres it horizontally.
                this.Top = 100;
                
                // Created first so the migration below works on the same connection.
                connDB = new SqlCeConnection(sDBConn);
                Sett = new WPF_smartprinter.Properties.Settings();

                menuAutosensing.IsChecked = Sett.Autosensing;
                menuOnlyFavorites.IsChecked = Sett.Favorit;

                // A missing last.txt is created empty so later writes find it. File.Create throws
                // when the settings folder does not exist, and the outer catch then stops
                // start-up.
                if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\last.txt"))
                    File.Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\last.txt").Close();
                else
                {                    
                    readLast = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\last.txt");
                    try
                    {
                        // ReadLine returns null on an empty file, so lastSendedArtNo stays null.
                        lastSendedArtNo = readLast.ReadLine();
                    }
                    catch
                    {
                        lastSendedArtNo = "0";
                    }
                    readLast.Close();
                }

                try
                {
                    // During migration the current file becomes Settings_OLD.sdf and
                    // Settings_NEW.sdf becomes Settings.sdf, so connDB now addresses the new file.
                    // UpdateOffsets and InsertOwn then take data from the old file. Both
                    // connections are closed before the old file is deleted, so it is no longer in
                    // use.
                    if (HelperClass.CheckNEW())
                    {
                        // File.Move throws when the target already exists, so an old copy left
                        // behind by an earlier run is removed first.
                        if(File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_OLD.sdf"))
                            File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_OLD.sdf");

                        File.Move(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings.sdf", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_OLD.sdf");
                        File.Move(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_NEW.sdf", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings.sdf");                       
                        
                        connDBOLD = new SqlCeConnection(sDBConnOLD);

                        HelperClass.UpdateOffsets(connDB, connDBOLD);
                        HelperClass.InsertOwn(connDB, connDBOLD);


                        if (connDBOLD.State == System.Data.ConnectionState.Open)
                            connDBOLD.Close();
                        if (connDB.State == System.Data.ConnectionState.Open)
                            connDB.Close();

                        File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_OLD.sdf");
                    }
                }
                catch
                {
                    // On a failure before the new file took the place of Settings.sdf, it is moved
                    // into place here; once it is in place, start-up goes on with it.
                    if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings.sdf"))
                        File.Move(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings_NEW.sdf", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\Settings.sdf");
                }

                // Must exist before any list loading, because GetFavorites, GetSettings and
                // LoadOwnSettings all cast DataContext to Model.
                this.DataContext = new Model();

                try
                {
                    try
                    {
                        // Registry write failures are ignored, so start-up still goes on.
                        HelperClass.WriteRegEntries();

                        HelperClass.WriteTP343SettingsKey();
                    }
                    catch { }

                    // Replaces the connection used during migration with a fresh, closed one.
                    connDB = new SqlCeConnection(sDBConn);
                    saveFileDialog1 = new SaveFileDialog();

                    //Load Settings
                    LoadSettings();

                    // Runs after LoadSettings because it needs sLocale. If LoadSettings failed,
                    // sLocale is empty and CultureInfo("") yields the invariant culture.
                    GlobalizeApp();

                    // The handlers are detached here and attached again at the end, so neither one
                    // runs while the list and ssdal are set up. Removing them first leaves one
                    // subscription each, whether or not markup attached them.
                    listBoxPrinter.SelectionChanged -= new SelectionChangedEventHandler(listBoxPrinter_SelectionChanged);
                    listView1.SelectionChanged -= new SelectionChangedEventHandler(listView1_SelectionChanged);
                                    
                    searchInstalledDrivers = new ManagementObjectSearcher("Select * From Win32_Printer");
                    ModelPrinter printers = new ModelPrinter();
                    foreach (ManagementObject queryObj in searchInstalledDrivers.Get())
                    {
                        // A printer is kept when its driver name contains "smartPrinter", "343" or
                        // "345", or contains both "A4+" and "(300".
                        if (queryObj["DriverName"].ToString().Contains("smartPrinter") || queryObj["DriverName"].ToString().Contains("343") || queryObj["DriverName"].ToString().Contains("345") || (queryObj["DriverName"].ToString().Contains("A4+") && queryObj["DriverName"].ToString().Contains("(300")))
                        {
                            // The two leading spaces are only for display.
                            // listBoxPrinter_SelectionChanged trims them off.
                            printers.PrinterList.Add(new Printer() { Name = "  " + queryObj["Name"].ToString(), Drucker = queryObj["DriverName"].ToString(), isChecked = false });
                            iPrinterStatus = Convert.ToInt32(queryObj["PrinterStatus"]);
                        }
                    }

                    listBoxPrinter.ItemsSource = printers.PrinterList;

                    ssdal = new ProcessStartInfo();
                    ssdal.FileName = "ssdal.exe";
                    ssdal.UseShellExecute = false;
                    ssdal.RedirectStandardOutput = true;
                    ssdal.CreateNoWindow = true;
                    ssdal.WindowStyle = ProcessWindowStyle.Hidden;

                    //Check Driverfiles
                    if (this.listBoxPrinter.Items.Count == 0)
                    {
                        // Uses strings filled by GlobalizeApp, so the language must be applied
                        // before this check.
                        MBoxErr box = new MBoxErr(sMessageNoDriverCaption, sMessageNoDriverText, sMessageNoDriverButton);
                        box.ShowDialog();
                    }
                    
                    // Starts with no printer selected. The handlers are detached, so nothing is
                    // loaded yet.
                    this.listBoxPrinter.SelectedIndex = -1;
                    this.listBoxPrinter.UpdateLayout();
                }
                catch (Exception ex)
                {
                    // An error here shows the message, and the handlers below are still attached.
                    MessageBox.Show(ex.Message + ex.StackTrace);
                }

                listView1.SelectionChanged += new SelectionChangedEventHandler(listView1_SelectionChanged);
                listBoxPrinter.SelectionChanged += new SelectionChangedEventHandler(listBoxPrinter_SelectionChanged);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ex.StackTrace);
            }
        }       

        /// <summary>
        /// Null until GlobalizeApp has run once.
        /// </summary>
        public static ResourceManager RM
        {
            get { return rm; }
        }
        
        /// <summary>
        /// Clears the list, then loads only the rows marked as favorites for the current printer
        /// type and language. Each of those rows is grouped under the localized favorites label.
        /// With the Favorit menu on, the own labels are appended; with it off, GetSettings clears
        /// the list and loads every row instead. Reader columns: 0 File, 1 Bild, 2 Versatz_H, 3
        /// Versatz_V, 4 Description, 5 TTPic, 6 TTText, 7 ArtNo, 8 Typ, 9 Heat, 10 Favorite, 11
        /// V_Offset.
        /// </summary>
        public void GetFavorites()
        {
            try
            {
                ((Model)this.DataContext).SettingsList.Clear();

                SqlCeCommand cmdDB = new SqlCeCommand();
                cmdDB.CommandText = @"SELECT Settings.[File], Settings.Bild, Settings.Versatz_H, Settings.Versatz_V, Description.Description, Settings.TTPic, Description.TTText, Settings.ArtNo, Description.Typ, Settings.Heat, Settings.Favorite, Settings.V_Offset FROM Settings INNER JOIN Description ON Settings.ArtNo = Description.ArtNo WHERE (Settings.Drucker = @Drucker) AND (Description.L_ID = @L_ID) AND Settings.[Favorite] = 1 ORDER BY Settings.Group_Order, Settings.[Order]";
                cmdDB.Parameters.Add("@Drucker", System.Data.SqlDbType.NVarChar);
                cmdDB.Parameters.Add("@L_ID", System.Data.SqlDbType.Int);
                // One printer type shares its rows with another, so its name is swapped before the
                // query. GetSettings, LoadOwnSettings and btnSett_Click make the same swap.
                if (sPrinterType == "TP345")
                {
                    cmdDB.Parameters[0].Value = "TP343";
                }
                else
                {
                    cmdDB.Parameters[0].Value = sPrinterType;
                }
                cmdDB.Parameters[1].Value = iLanguage_ID;
                cmdDB.Connection = connDB;

                // Opened only when closed, and left open for later queries and dialogs.
                if (connDB.State == System.Data.ConnectionState.Closed)
                    connDB.Open();
                // Without a printer type nothing is queried, so the list stays empty after the
                // clear above.
                if (!string.IsNullOrEmpty(sPrinterType))
                {
                    SqlCeDataReader r = cmdDB.ExecuteReader();
                    ((Model)this.DataContext).SettingsList.Clear();

                    while (r.Read())
                    {
                        ((Model)this.DataContext).SettingsList.Add(new Settings() { sImage = AppDomain.CurrentDomain.BaseDirectory + r[1].ToString(), sArtNo = r[7].ToString(), sDescription = r[4].ToString(), sSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\" + r[0].ToString(), fHorizontal = Convert.ToDouble(r[2].ToString()), fVertical = Convert.ToDouble(r[3].ToString()), sType = sFavoriten, sToolTip = r[6].ToString(), sTTImage = AppDomain.CurrentDomain.BaseDirectory + r[5].ToString(), iHeat = Convert.ToInt32(r[9].ToString()), bSettingsVisible = true, bV_Offset = Convert.ToBoolean(r[11].ToString()) });
                    }
                    // Closed before the next query runs on the same connection.
                    r.Close();

                    if (Sett.Favorit)
                        LoadOwnSettings();
                    else
                        GetSettings();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "(" + ex.StackTrace + ")");
            }
        }

        /// <summary>
        /// Loads every row for the current printer type and language, grouped by the Typ column,
        /// and then appends the own labels. It replaces whatever GetFavorites put in the list.
        /// </summary>
        public void GetSettings()
        {
            try
            {
                SqlCeCommand cmdDB = new SqlCeCommand();
                cmdDB.CommandText = @"SELECT Settings.[File], Settings.Bild, Settings.Versatz_H, Settings.Versatz_V, Description.Description, Settings.TTPic, Description.TTText, Settings.ArtNo, Description.Typ, Settings.Heat, Settings.Favorite,Settings.V_Offset FROM Settings INNER JOIN Description ON Settings.ArtNo = Description.ArtNo WHERE (Settings.Drucker = @Drucker) AND (Description.L_ID = @L_ID) ORDER BY Settings.Group_Order, Settings.[Order]";
                cmdDB.Parameters.Add("@Drucker", System.Data.SqlDbType.NVarChar);
                cmdDB.Parameters.Add("@L_ID", System.Data.SqlDbType.Int);
                if (sPrinterType == "TP345")
                {
                    cmdDB.Parameters[0].Value = "TP343";
                }
                else
                {
                    cmdDB.Parameters[0].Value = sPrinterType;
                }
                cmdDB.Parameters[1].Value = iLanguage_ID;
                cmdDB.Connection = connDB;

                if (connDB.State == System.Data.ConnectionState.Closed)
                    connDB.Open();
                // The list is cleared only when a printer type is known. Otherwise the previous
                // rows stay in place.
                if (!string.IsNullOrEmpty(sPrinterType))
                {
                    SqlCeDataReader r = cmdDB.ExecuteReader();
                    ((Model)this.DataContext).SettingsList.Clear();

                    while (r.Read())
                    {
                        ((Model)this.DataContext).SettingsList.Add(new Settings() { sImage = AppDomain.CurrentDomain.BaseDirectory + r[1].ToString(), sArtNo = r[7].ToString(), sDescription = r[4].ToString(), sSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\" + r[0].ToString(), fHorizontal = Convert.ToDouble(r[2].ToString()), fVertical = Convert.ToDouble(r[3].ToString()), sType = r[8].ToString(), sToolTip = r[6].ToString(), sTTImage = AppDomain.CurrentDomain.BaseDirectory + r[5].ToString(), iHeat = Convert.ToInt32(r[9].ToString()), bSettingsVisible = true, bV_Offset = Convert.ToBoolean(r[11]) });
                    }
                    r.Close();

                    LoadOwnSettings();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "(" + ex.StackTrace + ")");
            }
        }

        #region Globalization

        /// <summary>
        /// Runs the printer query again on each call. When several printers share the name, the
        /// last one enumerated wins.
        /// </summary>
        private string GetDriver(string sPrinterName)
        {
            string sDriverName = string.Empty;
            // The driver of the printer with the given name; an empty string is returned when
            // none matches.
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
        /// Order matters: the culture must be set before the resources are loaded, and both before
        /// the strings are applied.
        /// </summary>
        private void GlobalizeApp()
        {
            //Belegen
            SetCulture();
            SetResource();

            //Anwenden
            SetUIChanges();
        }
        private void SetCulture()
        {
            // An unknown culture name throws here. At start-up the constructor's catch then shows
            // the error.
            objCI = new CultureInfo(sLocale);
            System.Threading.Thread.CurrentThread.CurrentCulture = objCI;
            System.Threading.Thread.CurrentThread.CurrentUICulture = objCI;
        }
        private void SetResource()
        {
            // Looks for resource.<culture>.resources in the languages folder and falls back to the
            // neutral resource.resources.
            rm = System.Resources.ResourceManager.CreateFileBasedResourceManager("resource", strResourcesPath, null);

        }
        private void SetUIChanges()
        {
            // GetString returns null for a key that is missing, which leaves that label empty.
            lblMainWindowCaption.Content = rm.GetString("mainWindowCaption", objCI);
            lblInstalledPrinters.Content = rm.GetString("lblInstalledPrinters", objCI);
            lblSelectedprinter.Content = rm.GetString("lblSelectedprinter", objCI);
            lblDriverversion.Content = rm.GetString("lblDriverversion", objCI);
            // This label heads the port text that listBoxPrinter_SelectionChanged puts into
            // tbStatus.
            lblPrinterStatus.Content = rm.GetString("lblPortName", objCI);
            menuBearbeiten.Header = rm.GetString("menuBearbeiten", objCI);
            sMessageNoDriverText = rm.GetString("messageNoDriverText", objCI);
            sMessageNoDriverCaption = rm.GetString("messageNoDriverCaption", objCI);
            sMessageNoDriverButton = rm.GetString("messageNoDriverButton", objCI);
            sMessageImportOKText = rm.GetString("messageImportOKText", objCI);
            sMessageImportOKCaption = rm.GetString("messageImportOKCaption", objCI);
            sMessageImportOKButton = rm.GetString("messageImportOKButton", objCI);

            menuOwn.Header = rm.GetString("menuOwn", objCI);
            menuCreateOwn.Header = rm.GetString("menuCreateOwn", objCI);
            menuEditOwn.Header = rm.GetString("menuEditOwn", objCI);
            menuExportSettings.Header = rm.GetString("menuExportSettings", objCI);
            menuReset.Header = rm.GetString("menuReset", objCI);
            sMessageExportOKText = rm.GetString("messExportOK", objCI);

            // Disabled on every language change. LoadOwnSettings enables it again when own labels
            // exist, and the Set methods call GetFavorites right after.
            menuEditOwn.IsEnabled =false;

            menuSetup.Header = rm.GetString("menuSetup", objCI);

            sMessageUpdateYesText = rm.GetString("MessageUpdateYes", objCI);
            sMessageUpdateNoText = rm.GetString("MessageUpdateNo", objCI);
            sMessageUpdateNewVersionText = rm.GetString("MessageUpdateNewVersion", objCI);
            sMessageUpdateActualVersionText = rm.GetString("MessageUpdateActualVersion", objCI);
            sButtonOKText = rm.GetString("btnOK", objCI);
            sButtonCancelText = rm.GetString("btnOffSetCancel", objCI);

            menuCheckUpdate.Header = rm.GetString("menuUpdate", objCI);

            menuOnlyFavorites.Header = rm.GetString("menuFavorit", objCI);

            // Group header for the favorite rows in GetFavorites.
            sFavoriten = rm.GetString("dgOffsetColFavorite", objCI);
        }

        #endregion Globalization

        #region Settings

        /// <summary>
        /// Reads the four lines of settings.ini by cutting fixed prefixes. These match what
        /// SaveSettings writes: "Language = " is 11 characters, "Country_ID = " is 13 and
        /// "First_Start = " is 14. Example: "Language_ID = 2" with 13 characters removed leaves "
        /// 2", and Convert.ToInt32 accepts the leading space and returns 2. A missing line makes
        /// ReadLine return null, the Remove call throws, and the error is only logged, leaving
        /// sLocale empty.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                {
                    sSettingsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings.ini";

                    StreamReader reader = new StreamReader(sSettingsPath);
                    sLanguage = reader.ReadLine();
                    sLanguage = sLanguage.Remove(0, 11);
                    string sLanguageID = reader.ReadLine();
                    iLanguage_ID = Convert.ToInt32(sLanguageID.Remove(0, 13));
                    string sCountryID = reader.ReadLine();
                    iCountry_ID = Convert.ToInt32(sCountryID.Remove(0, 13));
                    string sFirstStart = reader.ReadLine();
                    int iFirstStart = Convert.ToInt32(sFirstStart.Remove(0, 14));
                    reader.Close();

                    // On first start the language follows the UI culture, and both English
                    // cultures become en-GB. Any other culture gets id 2 but keeps its own name in
                    // sLocale; for example "nl-NL" loads English descriptions under the nl-NL
                    // culture. The file is then rewritten with First_Start = 0, so later starts
                    // use the branch below.
                    if (iFirstStart == 1)
                    {
                        CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
                        sLocale = ci.Name;
                        switch (sLocale)
                        {
                            case "de-DE": iLanguage_ID = 1; break;
                            case "en-GB":
                            case "en-US": sLocale = "en-GB"; iLanguage_ID = 2;
                                break;
                            case "fr-FR": iLanguage_ID = 3; break;
                            case "pl-PL": iLanguage_ID = 9; break;
                            default: iLanguage_ID = 2; break;
                        }
                        SaveSettings("", iLanguage_ID, 0);
                    }
                    else
                    {
                        // Setting the tab raises tabControl1_SelectionChanged, which iCountTab
                        // makes skip this first time. Ids 4 and 29 fall to the default: the locale
                        // follows the current culture and the tab is left unchanged.
                        switch (iLanguage_ID)
                        {
                            case 1:
                                sLocale = "de-DE";
                                this.tabControl1.SelectedIndex = 0;
                                break;
                            case 2:
                                sLocale = "en-GB";
                                this.tabControl1.SelectedIndex = 1;
                                break;
                            case 3:
                                sLocale = "fr-FR";
                                this.tabControl1.SelectedIndex = 2;
                                break;
                            case 6:
                                sLocale = "es-ES";
                                this.tabControl1.SelectedIndex = 3;
                                break;
                            case 9:
                                sLocale = "pl-PL";
                                this.tabControl1.SelectedIndex = 4;
                                break;
                            default:
                                sLocale = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                debugWrite.WriteDebugLine(ex.Message);
            }
        }

        /// <summary>
        /// Overwrites settings.ini with the four lines that LoadSettings expects, and always sets
        /// First_Start to 0. sSettingsPath is set only by LoadSettings; until then the empty path
        /// makes the writer throw, and the error is only logged.
        /// </summary>
        private void SaveSettings(string Language, int ID, int iCountry)
        {
            try
            {
                StreamWriter sWrite = new StreamWriter(sSettingsPath, false);
                //write file
                sWrite.WriteLine("Language = " + Language);
                sWrite.WriteLine("Language_ID = " + ID.ToString());
                sWrite.WriteLine("Country_ID = " + iCountry.ToString());
                sWrite.WriteLine("First_Start = " + "0");
                sWrite.Close();
            }
            catch (Exception ex)
            {
                debugWrite.WriteDebugLine(ex.Message);
            }
        }

        /// <summary>
        /// Applies one label setting to the selected printer. HelperClass.WriteSDS is called with
        /// the file, both offsets, the locale, the offset flag and the type before ssdal.exe
        /// imports the file. The driver-side offset and heat calls for the printer type follow.
        /// Afterwards the article number is stored in last.txt, and the confirmation is shown only
        /// when bMess is true.
        /// </summary>
        public void SendSettings(Settings selected, bool bMess)
        {
            try
            {
                if (File.Exists(selected.sSettings))
                {
                    // The offsets are turned into text in the current culture, so their decimal
                    // separator follows the applied language.
                    HelperClass.WriteSDS(selected.sSettings, selected.fHorizontal.ToString(), selected.fVertical.ToString(),sLocale, selected.bV_Offset,sPrinterType);

                    ssdal.Arguments = "/p \"" + sPrinter + "\" settings import \"" + selected.sSettings + "\"";

                    using (Process proc = Process.Start(ssdal))
                        proc.WaitForExit();

                    // A vertical offset of 0 is changed to 0.1 on the list item itself before it
                    // is sent. Example: fVertical 0 is passed on as 0.1f.
                    if (selected.fVertical == 0) selected.fVertical = 0.1;

                    if (sPrinterType == "TP343" || sPrinterType == "TP345")
                    {
                        // When the row's V_Offset flag is set, 0 is sent instead of the stored
                        // vertical offset. The other printer-type branches make the same choice.
                        if (selected.bV_Offset)
                            TP343_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0);
                        else
                            TP343_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical);

                        TP343_Seagull.SetTemperatur(sPrinter, selected.iHeat);
                    }
                    if (sPrinterType == "smartPrinter")
                    {

                        if (selected.bV_Offset)
                            smartPrinter_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0);
                        else
                            smartPrinter_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical);

                        smartPrinter_Seagull.SetTemperatur(sPrinter, selected.iHeat);

                        smartPrinter_Seagull.SetStopPosition(sPrinter, (float)selected.fStopPosition);

                        smartPrinter_Seagull.SetCutterFunction(sPrinter, Convert.ToInt32(selected.bCut));

                        // The raw command goes out only when the article differs from the previous
                        // one and autosensing is checked. The comparison uses the old value,
                        // because lastSendedArtNo is updated further down.
                        if (lastSendedArtNo != selected.sArtNo && menuAutosensing.IsChecked)
                            RawPrinterHelper.SendStringToPrinter(sPrinter, "~S,SENSOR\n");
                    }

                    if (sPrinterType == "TP298")
                    {
                        if (selected.bV_Offset)
                            TP298_Seagull.SetVorlagenanfangAnpassung(sPrinter, 0,sDriverVersionSettings);
                        else
                            TP298_Seagull.SetVorlagenanfangAnpassung(sPrinter, (float)selected.fVertical, sDriverVersionSettings);

                        TP298_Seagull.SetTemperatur(sPrinter, selected.iHeat, sDriverVersionSettings);
                    }

                    // Created for every send but shown only when bMess is true. The resend after
                    // the offsets dialog passes false.
                    MBox box = new MBox(sMessageImportOKCaption, sMessageImportOKText, sMessageImportOKButton);

                    lastSendedArtNo = selected.sArtNo;
                    // Overwrites last.txt with the single article number that the constructor
                    // reads back.
                    StreamWriter writeLast = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\last.txt", false);
                    writeLast.Write(lastSendedArtNo.ToString());
                    writeLast.Close();

                    if (bMess)
                        box.ShowDialog();
                }
                else
                {
                    // A missing settings file sends nothing and leaves lastSendedArtNo unchanged.
                    MBoxErr box = new MBoxErr("Warning", "File '" + selected.sSettings + "' missing, Import aborted!", "OK");
                    box.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                debugWrite.WriteDebugLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends, and does not clear, the own labels stored for the current printer type. Callers
        /// clear or fill the list first. It has no catch of its own; both callers call it inside
        /// their try blocks. Columns: 0 File, 1 Description (used as the article number), 2 Bild
        /// (used as the tooltip image), 3 and 4 offsets, 5 Heat.
        /// </summary>
        public void LoadOwnSettings()
        {
            SqlCeCommand cmdDB = new SqlCeCommand();
            cmdDB.Connection = connDB;
            cmdDB.CommandText = "SELECT [File],Description,Bild,Versatz_H,Versatz_V,Heat FROM Own WHERE Drucker=@Drucker";
            cmdDB.Parameters.Add("@Drucker", System.Data.SqlDbType.NVarChar);
            if (sPrinterType == "TP345")
            {
                cmdDB.Parameters[0].Value = "TP343";
            }
            else
            {
                cmdDB.Parameters[0].Value = sPrinterType;
            }
            if (connDB.State == System.Data.ConnectionState.Closed)
                connDB.Open();
            SqlCeDataReader r = cmdDB.ExecuteReader();

            bOwnExist = false;
            while (r.Read())
            {
                bOwnExist = true;
                ((Model)this.DataContext).SettingsList.Add(new Settings() { sImage = AppDomain.CurrentDomain.BaseDirectory + "pictures\\EtickettenRolle.png", sArtNo = r[1].ToString(), sDescription = "", sSettings = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\" + r[0].ToString(), fHorizontal = Convert.ToDouble(r[3].ToString()), fVertical = Convert.ToDouble(r[4].ToString()), sType = rm.GetString("menuOwn", objCI), sToolTip = "", sTTImage = r[2].ToString(), iHeat = Convert.ToInt32(r[5].ToString()), bSettingsVisible=false,bV_Offset=false});
            }
            r.Close();
            // The edit-own menu item is enabled only when at least one own label was read.
            if (bOwnExist)
                menuEditOwn.IsEnabled = true;
            else
                menuEditOwn.IsEnabled = false; 
        }
        #endregion Settings

        #region Common Methods

        /// <summary>
        /// Runs ssdal.exe twice for the chosen printer, once for the version and once for the port.
        /// It then derives the printer type and the driver version and loads the label list. A null
        /// selection does nothing.
        /// </summary>
        private void listBoxPrinter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            if (listBoxPrinter.SelectedItem != null)
            {
                try
                {
                    menuExportSettings.IsEnabled = true;

                    Printer selected = (Printer)listBoxPrinter.SelectedItem;
                    sPrinter = selected.Name.Trim();

                    try
                    {
                        // From the version output, the first line is kept as the DAL version, the
                        // third as the OS and the fifth as the driver. For the driver, the text
                        // after the first ':' is trimmed. For example, a fifth line "Driver:
                        // 7.3.1" gives "7.3.1". Any failure leaves the driver empty.
                        ssdal.Arguments = "/p \"" + sPrinter + "\" version";

                        using (Process proc = Process.Start(ssdal))
                        using (StreamReader sr = proc.StandardOutput)
                        {
                            sDALVersion = sr.ReadLine();
                            sr.ReadLine();
                            sOS = sr.ReadLine();
                            sr.ReadLine();
                            string sDriverVersion = sr.ReadLine();
                            sDriver = sDriverVersion.Split(':')[1].Trim();
                        }                            
                    }
                    catch
                    {
                        sDriver = string.Empty;
                    }

                    // The port is the text after ':' on the third output line and is not trimmed.
                    // Any failure, including output with fewer lines, gives "-".
                    ssdal.Arguments = "/p \"" + sPrinter + "\" get PortName";

                    try
                    {
                        using (Process proc = Process.Start(ssdal))
                        using (StreamReader sr = proc.StandardOutput)
                        {
                            sr.ReadLine();
                            sr.ReadLine();
                            string sStatus = sr.ReadLine();
                            sPort = sStatus.Split(':')[1];
                        }
                    }
                    catch
                    {
                        sPort = "-";
                    }

                    textBox1.Text = sDriver;
                    textBox2.Text = GetDriver(sPrinter);
                    tbStatus.Text = sPort;

                    // The type comes from the printer query's driver name, not from the ssdal.exe
                    // version output.
                    sPrinterType = HelperClass.GetType(textBox2.Text);

                    // The reset menu item is enabled only for driver names containing "smart".
                    if (GetDriver(sPrinter).Contains("smart"))
                    {
                        menuResetSP.IsEnabled = true;
                    }
                    else
                    {
                        menuResetSP.IsEnabled = false;
                    }

                    try
                    {
                        // Reads the parts between the dots, e.g. "7.3.1" gives 7, 3, 1 and "10.2"
                        // gives 10, 2.
                        string[] sVersionParts = sDriver.Split('.');
                        // An empty or non-numeric driver version throws here. The catch below then
                        // shows an error and GetFavorites is not called, so the list is not
                        // reloaded.
                        int iMajor = Convert.ToInt32(sVersionParts[0]);
                        int iMinor = Convert.ToInt32(sVersionParts[1]);

                        int iBuild = -1;
                        
                        try
                        {
                            // A missing third part leaves iBuild at -1, giving a two-part version
                            // string such as "7.3".
                            iBuild = Convert.ToInt32(sVersionParts[2]);
                        }
                        catch { }

                        if(iBuild == -1)
                        {
                            sDriverVersionSettings = iMajor.ToString() + "." + iMinor.ToString();
                        }
                        else
                        {
                            sDriverVersionSettings = iMajor.ToString() + "." + iMinor.ToString() + "." + iBuild.ToString();
                        }


                        // Major versions below 7 and versions 7.0 to 7.2 only show a message; the
                        // label list is still loaded.
                        if (iMajor < 7)
                        {
                            MessageBox.Show("Import only for Seagull Drivers! (http://www.vendor.example/printer)");
                        }

                        else if (iMajor == 7 && iMinor < 3)
                        {
                            MessageBox.Show("Driver not supported! Please update driver! (http://www.vendor.example/printer)");
                        }

                        GetFavorites();
                    }
                    catch
                    {
                        // Reached when the version has fewer than two parts or a part is not a
                        // number.
                        MessageBox.Show("Error retrieving driver information! Please uninstall driver and reinstall. (http://www.vendor.example/printer)");
                    }
                }
                catch (Exception ex)
                {
                    // Clears the version and driver fields after an unexpected error.
                    MessageBox.Show(ex.Message + "(" + ex.StackTrace + ")");
                    textBox1.Text = string.Empty;
                    textBox2.Text = string.Empty;
                }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged from any point where the left button is pressed.
            DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Each close, info and minimize button fades to half opacity on hover and returns to full
        /// when the mouse leaves.
        /// </summary>
        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnClose.Opacity = 0.5;
        }

        private void btnInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnInfo.Opacity = 1;
        }

        private void btnInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnInfo.Opacity = 0.5;
        }

        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnClose.Opacity = 1;
        }

        private void btnMinimize_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnMinimize.Opacity = 0.5;
        }

        private void btnMinimize_MouseLeave(object sender, MouseEventArgs e)
        {
            this.btnMinimize.Opacity = 1;
        }

        /// <summary>
        /// Each Set method stores the language id and code with the current country, then sets the
        /// culture name. It applies the new strings and reloads the list so descriptions come in
        /// that language.
        /// </summary>
        private void SetDeutsch()
        {
            iLanguage_ID = 1;
            SaveSettings("DE", 1, iCountry_ID);
            sLocale = "de-DE";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetEnglisch()
        {
            iLanguage_ID = 2;
            SaveSettings("ENG", 2, iCountry_ID);
            sLocale = "en-GB";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetFranzoesisch()
        {
            iLanguage_ID = 3;
            SaveSettings("FRA", 3, iCountry_ID);
            sLocale = "fr-FR";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetItalienisch()
        {
            iLanguage_ID = 4;
            SaveSettings("ITA", 4, iCountry_ID);
            sLocale = "it-IT";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetPolnisch()
        {
            iLanguage_ID = 9;
            SaveSettings("POL", 9, iCountry_ID);
            sLocale = "pl-PL";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetTuerkisch()
        {
            iLanguage_ID = 29;
            SaveSettings("TUR", 29, iCountry_ID);
            sLocale = "tr-TR";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }

        private void SetSpanisch()
        {
            iLanguage_ID = 6;
            SaveSettings("ESP", 6, iCountry_ID);
            sLocale = "es-ES";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }
        /// <summary>
        /// Same as SetPolnisch except that "PL" is written as the language code. This is the one
        /// the Polish tab calls.
        /// </summary>
        private void SetPolish()
        {
            iLanguage_ID = 9;
            SaveSettings("PL", 9, iCountry_ID);
            sLocale = "pl-PL";
            GlobalizeApp();
            GetFavorites();
            this.InvalidateVisual();
        }
        #endregion Common Methods

        #region EventHandler

        #region Menu
        /// <summary>
        /// Opens the offsets dialog on the shared connection and reloads the list after it closes.
        /// It then reopens the group that was expanded last. Finally it resends the last-sent
        /// article without a message so edited offsets reach the printer. The resend runs even when
        /// the dialog part failed.
        /// </summary>
        private void menuBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Offsets dialog = new Offsets(sLocale, strResourcesPath, connDB, debugWrite, iLanguage_ID.ToString());
                dialog.Owner = this;
                dialog.ShowDialog();

                GetFavorites();
                MyApplication.DoEvents();
                if (tmpStack != null)
                {
                    // Only the child at iSelectedExpander is touched. Its first visual child is
                    // expected to be the Expander.
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(tmpStack); i++)
                    {
                        if (i == iSelectedExpander)
                        {
                            DependencyObject dest = VisualTreeHelper.GetChild(tmpStack, i);
                            Expander child = (Expander)VisualTreeHelper.GetChild(dest, 0);
                            child.IsExpanded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }

            // When several entries share the article number, the last one in the list is used.
            if (!string.IsNullOrEmpty(lastSendedArtNo))
            {
                lastSended = null;
                foreach (Settings item in ((Model)this.DataContext).SettingsList)
                {
                    if (item.sArtNo == lastSendedArtNo)
                        lastSended = item;
                }
                
                if(lastSended != null)
                    SendSettings(lastSended,false);
            }
        }

        /// <summary>
        /// Reloads with GetSettings, which shows every row whatever the favorites setting is. The
        /// edit-own and reset handlers below do the same.
        /// </summary>
        private void menuCreateOwn_Click(object sender, RoutedEventArgs e)
        {
            CreateOwnLabels dialog = new CreateOwnLabels(sLocale, strResourcesPath, this, connDB, debugWrite);
            dialog.Owner = this;
            dialog.ShowDialog();
            GetSettings();
        }

        private void menuEditOwn_Click(object sender, RoutedEventArgs e)
        {
            OffsetsOwn dialog = new OffsetsOwn(sLocale, strResourcesPath, this, connDB, debugWrite);
            dialog.Owner = this;
            dialog.ShowDialog();
            GetSettings();
        }


        private void menuReset_Click(object sender, RoutedEventArgs e)
        {
            ResetSettings dialog = new ResetSettings(sLocale, strResourcesPath, this, connDB);
            dialog.Owner = this;
            dialog.ShowDialog();
            GetSettings();
        }

        /// <summary>
        /// Enabled only after a printer has been selected, so sPrinter is set. A cancelled dialog
        /// returns without exporting.
        /// </summary>
        private void menuExportSettings_Click(object sender, RoutedEventArgs e)
        {
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.Filter = "(*.sds)|*.sds";
            if (saveFileDialog1.ShowDialog() != true)
                return;
            string sFile = saveFileDialog1.FileName;

            if (!string.IsNullOrEmpty(sFile))
            {
                // The success message waits until ssdal has written the file.
                ssdal.Arguments = "/p \"" + sPrinter + "\" settings export \"" + sFile + "\"";
                using (Process proc = Process.Start(ssdal))
                    proc.WaitForExit();

                MBox box = new MBox("", sMessageExportOKText, "OK");
                box.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the DAL version read at printer selection, which is null before a printer is
        /// chosen.
        /// </summary>
        private void menuInfo_Click(object sender, RoutedEventArgs e)
        {
            Info dialog = new Info(sDALVersion);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        #endregion Menu

        //Send or import Settings
        private void GetSelected()
        {
            // Setting SelectedIndex to -1 below raises SelectionChanged again. That call lands
            // here with -1 and does nothing. The index is taken as a position in SettingsList.
            if (listView1.SelectedIndex == -1)
            {
            }
            else
            {
                int index = listView1.SelectedIndex;
                Settings sel = ((Model)this.DataContext).SettingsList[index];

                SendSettings(sel,true);
                listView1.SelectedIndex = -1;
            }
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetSelected();
        }

        #region Change Language Events

        private void menuSetIP_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the selected printer name, which is null before a printer is
            // chosen.
            IPSetting dialog = new IPSetting(sLocale, strResourcesPath, this, sPrinter);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        #endregion Change Language Events
        #endregion EventHandler

        private void menuResetSP_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Reset smartPrinter? All Settings will be lost!", "Reset", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

            // The raw reset string is sent only after OK is confirmed.
            if (result == MessageBoxResult.OK)
                RawPrinterHelper.SendStringToPrinter(sPrinter, "^Z+\n");
        }

        #region ExpanderEvents
        /// <summary>
        /// Keeps only one group open. The expander's parent is the group item, whose parent is the
        /// panel of groups. Every other group's first child is collapsed, and the index of this
        /// group is stored for reopening later.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander tmpExpander = (Expander)sender;

            DependencyObject groupItem = VisualTreeHelper.GetParent(tmpExpander);
            DependencyObject itemsPanel = VisualTreeHelper.GetParent(groupItem);

            tmpStack = (StackPanel)itemsPanel;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itemsPanel); i++)
            {
                DependencyObject dest = VisualTreeHelper.GetChild(itemsPanel, i);
                if (dest != groupItem)
                {
                    try
                    {
                        // Children whose first visual child is not an Expander are skipped.
                        Expander child = (Expander)VisualTreeHelper.GetChild(dest, 0);
                        child.IsExpanded = false;
                    }
                    catch { }
                }
                else
                    iSelectedExpander = i;
            }
        }
        #endregion ExpanderEvents

        #region Tabs

        /// <summary>
        /// Tab indexes map to German, English, French, Spanish and Polish, and any other index to
        /// English. The first call, made while iCountTab is 1, is skipped.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (iCountTab < 1)
            {
                switch (tabControl1.SelectedIndex)
                {
                    case 0:
                        SetDeutsch();
                        break;
                    case 1:
                        SetEnglisch();
                        break;
                    case 2:
                        SetFranzoesisch();
                        break;
                    case 3:
                        SetSpanisch();
                        break;
                    case 4:
                        SetPolish();
                        break;
                    default:
                        SetEnglisch();
                        break;
                }
            }
            iCountTab--;
        }
        #endregion Tabs

        private void menuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            Version serverVersion;
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Version actVersion = assembly.GetName().Version;

            // CheckUpdate compares the running assembly version. When no update exists, the same
            // dialog is shown with its OK button hidden.
            if (HelperClass.CheckUpdate(actVersion,out serverVersion))
            {                
                MBoxUpdate box = new MBoxUpdate(sMessageUpdateYesText, sMessageUpdateNewVersionText, sButtonOKText, sButtonCancelText);
                box.ShowDialog();
            }
            else
            {
                MBoxUpdate box = new MBoxUpdate(sMessageUpdateNoText, sMessageUpdateActualVersionText, sButtonOKText, sButtonOKText);
                box.btnUpdateOK.Visibility = System.Windows.Visibility.Hidden;
                box.ShowDialog();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres horizontally on the primary screen. Example: width 1920 and window width 800
            // give Left 560.
            var screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            Left = (screenWidth - Width) / 2;
            Top = 50;
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            Info dialog = new Info(sDALVersion);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void menuAutosensing_Checked(object sender, RoutedEventArgs e)
        {
            // Saved immediately. SendSettings reads the menu state to decide on the raw command.
            Sett.Autosensing = menuAutosensing.IsChecked;
            Sett.Save();
        }

        private void menuOnlyFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Saved and the list reloaded at once, so GetFavorites picks the new mode.
            Sett.Favorit = menuOnlyFavorites.IsChecked;
            Sett.Save();

            GetFavorites();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reopens the last expanded group. Errors, such as a null tmpStack before any
                // group was expanded, are ignored.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(tmpStack); i++)
                {
                    if (i == iSelectedExpander)
                    {
                        DependencyObject dest = VisualTreeHelper.GetChild(tmpStack, i);
                        Expander child = (Expander)VisualTreeHelper.GetChild(dest, 0);
                        child.IsExpanded = true;
                    }
                }
            }
            catch { }
        }

        private void menuFastViewer_Click(object sender, RoutedEventArgs e)
        {
            Process proc = new Process();
            // Opens a fixed web address through the shell's default handler.
            proc.StartInfo = new ProcessStartInfo("http://www.vendor.example/fastviewer");

            proc.Start();
        }

        /// <summary>
        /// The button's Tag holds the article number of its row. When several rows match, the last
        /// one is used. Only when the dialog returns true are its outSettings sent, with the
        /// confirmation shown.
        /// </summary>
        private void btnSett_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            String sArtNo = btn.Tag.ToString();
            String sDrucker = sPrinterType;
            if (sDrucker == "TP345")
            {
                sDrucker = "TP343";
            }

            Settings tmpSettings = null;
            foreach (Settings item in ((Model)this.DataContext).SettingsList)
            {
                if (item.sArtNo == sArtNo)
                {
                    tmpSettings = item;
                }
            }

            UpdateSettingsBotton dialog = new UpdateSettingsBotton(sLocale, strResourcesPath, connDB, iLanguage_ID.ToString(), sArtNo, sDrucker, tmpSettings);
            dialog.Topmost = true;
            bool? dialogValue = dialog.ShowDialog();
            Settings oSett = dialog.outSettings;
            if (dialogValue == true)
            {
                SendSettings(oSett,true);
            }
        }

        /// <summary>
        /// Holds a name, a driver name and a checked flag for one printer. The printer list box
        /// itself is filled with Printer objects from ModelPrinter.
        /// </summary>
        public class printerItem
        {
            public string sName { get; set; }
            public string sDriverName { get; set; }
            public Boolean IsChecked { get; set; }
        }
    }
}
