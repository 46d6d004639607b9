/*
 * Edits the description, offsets and heat of the own labels in the Own table, which needs no
 * language filter. The flow is the same as in the language-bound grid. Culture and texts come
 * first, then all rows go into listOffsets, which is bound to dgOffset and edited in place, and OK
 * runs one UPDATE per row. Unlike that grid, the description is written back, and no favourite
 * flag is read or saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for OffsetsOwn.xaml: description, offsets and heat of the own labels.
    /// </summary>
    public partial class OffsetsOwn : Window
    {
        private CultureInfo objCI;
        /// <summary>
        /// Static and shared by all OffsetsOwn windows; the latest SetResource call wins.
        /// </summary>
        private static ResourceManager rm;
        private string sLocale = string.Empty;
        private string sResources = string.Empty;
        /// <summary>
        /// Opened here when found closed and never closed here; the caller keeps ownership.
        /// </summary>
        private SqlCeConnection conn;
        private MainWindow reference;
        private DebugWriter writeDebug;
        private ObservableCollection<UpdateSettingsBotton.OffSet> listOffsets = new ObservableCollection<UpdateSettingsBotton.OffSet>();

        public OffsetsOwn(string sLocal, string sPath, MainWindow refWin, SqlCeConnection connDB, DebugWriter _writeDebug)
        {
            sLocale = sLocal;
            sResources = sPath;
            reference = refWin;
            conn = connDB;
            writeDebug = _writeDebug;
            // Creates the named columns and buttons that SetUIChanges fills.
            InitializeComponent();
            GlobalizeApp();
            LoadOffsets();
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
            Title = rm.GetString("menuEditOwn", objCI);
            colDesc.Header = rm.GetString("lblDescription", objCI);
            colDrucker.Header = rm.GetString("dgOffSetColDrucker", objCI);
            colHorizontal.Header = rm.GetString("dgOffsetColOffsetHorizontal", objCI);
            colVertical.Header = rm.GetString("dgOffsetColOffsetVertical", objCI);
            colHeat.Header = rm.GetString("dgOffsetColmm", objCI);
            btnOffSetOK.Content = rm.GetString("btnOffSetOK", objCI);
            btnOffSetCancel.Content = rm.GetString("btnOffSetCancel", objCI);
        }

        private void LoadOffsets()
        {
            try
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                // Every own label, ordered by printer and then alphabetically by description; the
                // query needs no parameters.
                cmd.CommandText = "SELECT ID, Description, Drucker, Versatz_H, Versatz_V, Heat FROM Own ORDER BY Drucker, Description";
                if (conn.State == ConnectionState.Closed) conn.Open();

                SqlCeDataReader r = cmd.ExecuteReader();
                // Favorite is not set and stays false; OK does not save it either.
                while (r.Read())
                {
                    // Drucker comes first: the setters clamp by printer type.
                    listOffsets.Add(new UpdateSettingsBotton.OffSet() { ID = Convert.ToInt32(r[0]), Desc = r[1].ToString(), Drucker = r[2].ToString(), Horizontal = Convert.ToDouble(r[3]), Vertical = Convert.ToDouble(r[4]), Heat = Convert.ToInt32(r[5]) });
                }
                r.Close();
                // If reading throws, this line is skipped and the grid shows nothing.
                dgOffset.ItemsSource = listOffsets;
            }
            catch (Exception ex)
            {
                writeDebug.WriteDebugLine(ex.Message);
            }
        }

        private void btnOffSetOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes a pending cell edit into the bound object first; otherwise the last typed
                // value would not be saved.
                dgOffset.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);

                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                // Description is part of the update, so renamed labels are stored; the printer
                // type is not.
                cmd.CommandText = "UPDATE Own SET Description = @Desc, Versatz_H = @Versatz_H, Versatz_V = @Versatz_V, Heat = @Heat WHERE ID = @ID";
                cmd.Parameters.Add("@Desc", SqlDbType.NVarChar);
                cmd.Parameters.Add("@Versatz_H", SqlDbType.Float);
                cmd.Parameters.Add("@Versatz_V", SqlDbType.Float);
                cmd.Parameters.Add("@Heat", SqlDbType.Int);
                cmd.Parameters.Add("@ID", SqlDbType.Int);
                if (conn.State == ConnectionState.Closed) conn.Open();

                foreach (UpdateSettingsBotton.OffSet row in listOffsets)
                {
                    // Index order matches the Add calls: Desc, Versatz_H, Versatz_V, Heat, ID.
                    cmd.Parameters[0].Value = row.Desc;
                    cmd.Parameters[1].Value = row.Horizontal;
                    cmd.Parameters[2].Value = row.Vertical;
                    cmd.Parameters[3].Value = row.Heat;
                    cmd.Parameters[4].Value = row.ID;
                    // One statement per row without a transaction, so a failure partway through
                    // the list leaves the earlier rows updated.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the window closes below regardless.
                writeDebug.WriteDebugLine(ex.Message);
            }
            Close();
        }

        private void btnOffSetCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing, so grid edits are lost with the window.
            Close();
        }
    }
}
