/*
 * Asks for confirmation and, on OK, sets the horizontal offset, vertical offset and heat of every
 * Settings row to 0 in one statement; favourites and the Own table are left as they are. Failures
 * go to the main window's debug writer, and the dialog closes either way; Cancel writes nothing.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for ResetSettings.xaml: after confirmation, the offsets and heat of
    /// every label go back to 0.
    /// </summary>
    public partial class ResetSettings : Window
    {
        private CultureInfo objCI;
        /// <summary>
        /// Static, so it is shared by every ResetSettings window.
        /// </summary>
        private static ResourceManager rm;
        private string sLocale = string.Empty;
        private string sResources = string.Empty;
        private SqlCeConnection conn;
        /// <summary>
        /// Used only to reach its debugWrite when the update fails.
        /// </summary>
        private MainWindow reference;

        public ResetSettings(string sLocal, string sPath, MainWindow refWin, SqlCeConnection connDB)
        {
            sLocale = sLocal;
            sResources = sPath;
            reference = refWin;
            conn = connDB;
            // The controls must exist before SetUIChanges sets their texts.
            InitializeComponent();
            GlobalizeApp();
        }

        private void GlobalizeApp()
        {
            SetCulture();
            SetResource();
            SetUIChanges();
        }

        private void SetCulture()
        {
            objCI = new CultureInfo(sLocale);
            Thread.CurrentThread.CurrentCulture = objCI;
            Thread.CurrentThread.CurrentUICulture = objCI;
        }

        private void SetResource()
        {
            rm = ResourceManager.CreateFileBasedResourceManager("resource", sResources, null);
        }

        private void SetUIChanges()
        {
            Title = rm.GetString("menuReset", objCI);
            tbQuestion.Text = rm.GetString("messResetQuestion", objCI);
            btnResetOK.Content = rm.GetString("btnOffSetOK", objCI);
            btnResetCancel.Content = rm.GetString("btnOffSetCancel", objCI);
        }

        private void btnResetOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                // No WHERE clause: the rows of every printer and label are reset.
                cmd.CommandText = "UPDATE Settings SET Versatz_H = 0, Versatz_V = 0, Heat = 0";
                if (conn.State == ConnectionState.Closed) conn.Open();
                // The connection is opened if closed and left open for the caller.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                reference.debugWrite.WriteDebugLine(ex.Message);
            }
            Close();
        }

        private void btnResetCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
