using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace WPF_smartprinter
{
    public static class HelperClass
    {
        private static string sDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\";

        /// <summary>
        /// True when a new database (Settings_NEW.sdf) has been delivered beside Settings.sdf.
        /// </summary>
        public static bool CheckNEW()
        {
            return File.Exists(sDataPath + "Settings_NEW.sdf");
        }

        /// <summary>
        /// Carries the user's values of every label from the old database into the row of the
        /// same ArtNo and printer in the new one.
        /// </summary>
        public static void UpdateOffsets(SqlCeConnection conn, SqlCeConnection connOld)
        {
            SqlCeCommand cmdOld = new SqlCeCommand();
            cmdOld.Connection = connOld;
            cmdOld.CommandText = "SELECT ArtNo, Drucker, Versatz_H, Versatz_V, Heat, Favorite, Stop_Position, Cut FROM Settings";

            SqlCeCommand cmdNew = new SqlCeCommand();
            cmdNew.Connection = conn;
            cmdNew.CommandText = "UPDATE Settings SET Versatz_H = @Versatz_H, Versatz_V = @Versatz_V, Heat = @Heat, Favorite = @Favorite, Stop_Position = @StopPos, Cut = @Cut WHERE ArtNo = @ArtNo AND Drucker = @Drucker";
            cmdNew.Parameters.Add("@ArtNo", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Drucker", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Versatz_H", SqlDbType.Float);
            cmdNew.Parameters.Add("@Versatz_V", SqlDbType.Float);
            cmdNew.Parameters.Add("@Heat", SqlDbType.Int);
            cmdNew.Parameters.Add("@Favorite", SqlDbType.Bit);
            cmdNew.Parameters.Add("@StopPos", SqlDbType.Float);
            cmdNew.Parameters.Add("@Cut", SqlDbType.Bit);

            Copy(cmdOld, cmdNew, 8);
        }

        /// <summary>
        /// Copies all own labels of the old database into the new one.
        /// </summary>
        public static void InsertOwn(SqlCeConnection conn, SqlCeConnection connOld)
        {
            SqlCeCommand cmdOld = new SqlCeCommand();
            cmdOld.Connection = connOld;
            cmdOld.CommandText = "SELECT [File], Description, Bild, Versatz_H, Versatz_V, Drucker, Heat FROM Own";

            SqlCeCommand cmdNew = new SqlCeCommand();
            cmdNew.Connection = conn;
            cmdNew.CommandText = "INSERT INTO Own ([File],Description,Bild,Versatz_H,Versatz_V,Drucker,Heat) VALUES (@File,@Desc,@Bild,@Versatz_H,@Versatz_V,@Drucker,@Heat)";
            cmdNew.Parameters.Add("@File", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Desc", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Bild", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Versatz_H", SqlDbType.Float);
            cmdNew.Parameters.Add("@Versatz_V", SqlDbType.Float);
            cmdNew.Parameters.Add("@Drucker", SqlDbType.NVarChar);
            cmdNew.Parameters.Add("@Heat", SqlDbType.Int);

            Copy(cmdOld, cmdNew, 7);
        }

        /// <summary>
        /// Runs cmdNew once for every row that cmdOld reads, its parameters taking the row's
        /// iColumns columns in order.
        /// </summary>
        private static void Copy(SqlCeCommand cmdOld, SqlCeCommand cmdNew, int iColumns)
        {
            if (cmdOld.Connection.State == ConnectionState.Closed)
                cmdOld.Connection.Open();
            if (cmdNew.Connection.State == ConnectionState.Closed)
                cmdNew.Connection.Open();

            List<object[]> rows = new List<object[]>();
            SqlCeDataReader r = cmdOld.ExecuteReader();
            while (r.Read())
            {
                object[] row = new object[iColumns];
                for (int i = 0; i < iColumns; i++)
                    row[i] = r[i];
                rows.Add(row);
            }
            r.Close();

            foreach (object[] row in rows)
            {
                for (int i = 0; i < row.Length; i++)
                    cmdNew.Parameters[i].Value = row[i];
                cmdNew.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Registers the smartscript: link protocol for the current user, so that a link starts
        /// this program with the link as its argument (ExternStart).
        /// </summary>
        public static void WriteRegEntries()
        {
            string sExe = System.Reflection.Assembly.GetExecutingAssembly().Location;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\smartscript"))
            {
                key.SetValue("", "URL:smartscript Protocol");
                key.SetValue("URL Protocol", "");
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", "\"" + sExe + "\" \"%1\"");
            }
        }

        /// <summary>
        /// The TP343 driver falls back to the settings stored for it in the registry while its
        /// "use current settings" flag is set; this entry keeps that flag off, as the driver
        /// patches in TP343_Seagull do.
        /// </summary>
        public static void WriteTP343SettingsKey()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\OBLERIO\Printer Settings\TP343"))
                key.SetValue("AktuelleDruckeinstellungenVerwenden", 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The printer type of a driver name, from the same name parts that MainWindow lists
        /// printers by; "" for an unsupported driver.
        /// </summary>
        public static string GetType(string sDriverName)
        {
            if (sDriverName.Contains("smartPrinter"))
                return "smartPrinter";
            if (sDriverName.Contains("343"))
                return "TP343";
            if (sDriverName.Contains("345"))
                return "TP345";
            if (sDriverName.Contains("A4+") && sDriverName.Contains("(300"))
                return "TP298";
            return "";
        }

        /// <summary>
        /// Writes the offsets into the label's .sds file before ssdal imports it. The numbers
        /// come as text in the culture sLocale and are stored with a decimal point; the vertical
        /// offset only when bV_Offset is set, otherwise the driver takes it.
        /// </summary>
        public static void WriteSDS(string sFile, string sHorizontal, string sVertical, string sLocale, bool bV_Offset, string sPrinterType)
        {
            CultureInfo ci = new CultureInfo(sLocale);
            string[] lines = File.ReadAllLines(sFile);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("HorizontalOffset="))
                    lines[i] = "HorizontalOffset=" + double.Parse(sHorizontal, ci).ToString(CultureInfo.InvariantCulture);
                else if (bV_Offset && lines[i].StartsWith("VerticalOffset="))
                    lines[i] = "VerticalOffset=" + double.Parse(sVertical, ci).ToString(CultureInfo.InvariantCulture);
            }
            File.WriteAllLines(sFile, lines);
        }

        /// <summary>
        /// Reads the version published beside Printer_Settings.zip on the update site; true when
        /// it is newer than actVersion.
        /// </summary>
        public static bool CheckUpdate(Version actVersion, out Version serverVersion)
        {
            serverVersion = actVersion;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    serverVersion = new Version(client.DownloadString("http://updates.example/download/version.txt").Trim());
                }
            }
            catch
            {
                return false;
            }
            return serverVersion > actVersion;
        }

        /// <summary>
        /// The program path that smartScript records when it starts; "" when it never did.
        /// </summary>
        public static string GetSmartScriptPath()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\OBLERIO\smartScript"))
                return key == null ? "" : Convert.ToString(key.GetValue("Path", ""));
        }
    }
}
