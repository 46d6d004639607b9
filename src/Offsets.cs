/*
 * Shows the offsets, heat and favourite flag of every label that has a description in the given
 * language, and writes them back on OK. The constructor sets the thread culture, loads the
 * localized texts and then the rows. Each row becomes an OffSet object in listOffsets, which the
 * grid edits in place, and the OK handler updates each Settings row by ID from those objects. The
 * connection is opened here when it is closed, but it is never closed here, and database errors
 * are only written to the DebugWriter.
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
    /// Interaction logic for Offsets.xaml: the offsets, heat and favourite flag of every label in
    /// the selected language, edited in one grid.
    /// </summary>
    public partial class Offsets : Window
    {
        private CultureInfo objCI;
        /// <summary>
        /// Static, so every Offsets window shares it and each new window replaces it.
        /// </summary>
        private static ResourceManager rm;
        private string sLocale = string.Empty;
        private string sResources = string.Empty;
        /// <summary>
        /// The language ID is kept as text; a value that is not an integer makes LoadOffsets fail
        /// inside its try, so the grid stays empty.
        /// </summary>
        private string sLid = string.Empty;
        private SqlCeConnection conn;
        private DebugWriter writeDebug;
        private ObservableCollection<UpdateSettingsBotton.OffSet> listOffsets = new ObservableCollection<UpdateSettingsBotton.OffSet>();

        public Offsets(string sLocal, string sPath, SqlCeConnection connDB, DebugWriter _writeDebug, string sL_ID)
        {
            sLocale = sLocal;
            sResources = sPath;
            conn = connDB;
            writeDebug = _writeDebug;
            sLid = sL_ID;
            // Must come before GlobalizeApp, whose header and button texts go to controls created
            // here.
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
            // Sets the culture of the calling UI thread, so it stays in force after this window
            // closes.
            Thread.CurrentThread.CurrentCulture = objCI;
            Thread.CurrentThread.CurrentUICulture = objCI;
        }

        private void SetResource()
        {
            // Looks for resource.<culture>.resources files in the sResources folder and falls back
            // to the neutral file.
            rm = ResourceManager.CreateFileBasedResourceManager("resource", sResources, null);
        }

        private void SetUIChanges()
        {
            Title = rm.GetString("menuBearbeiten", objCI);
            colFavorite.Header = rm.GetString("dgOffsetColFavorite", objCI);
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
                // The inner join drops settings that have no description in this language; rows
                // come grouped by printer, then by Group_Order and Order.
                cmd.CommandText = "SELECT Settings.ID, Description.Description, Settings.Favorite, Settings.Drucker, Settings.Versatz_H, Settings.Versatz_V, Settings.Heat FROM Settings INNER JOIN Description ON Settings.ArtNo = Description.ArtNo WHERE Description.L_ID = @L_ID ORDER BY Settings.Drucker, Settings.Group_Order, Settings.[Order]";
                cmd.Parameters.Add("@L_ID", SqlDbType.Int);
                cmd.Parameters[0].Value = Convert.ToInt32(sLid);
                if (conn.State == ConnectionState.Closed) conn.Open();

                SqlCeDataReader r = cmd.ExecuteReader();
                // Favorite goes through ToString: a bool read from a BIT column gives "True" or
                // "False", which Convert.ToBoolean parses back.
                while (r.Read())
                {
                    // Drucker comes first: the setters clamp by printer type.
                    listOffsets.Add(new UpdateSettingsBotton.OffSet() { ID = Convert.ToInt32(r[0]), Desc = r[1].ToString(), Favorite = Convert.ToBoolean(r[2].ToString()), Drucker = r[3].ToString(), Horizontal = Convert.ToDouble(r[4]), Vertical = Convert.ToDouble(r[5]), Heat = Convert.ToInt32(r[6]) });
                }
                r.Close();
                // The grid is bound only after all rows are read, so a failed load leaves it
                // without a source.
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
                // Commits a cell still in edit mode so that its value reaches listOffsets before
                // the loop reads it.
                dgOffset.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);

                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                // Every row is written, changed or not; description and printer are never written
                // back.
                cmd.CommandText = "UPDATE Settings SET Versatz_H = @Versatz_H, Versatz_V = @Versatz_V, Heat = @Heat, Favorite = @Favorite WHERE ID = @ID";
                cmd.Parameters.Add("@Versatz_H", SqlDbType.Float);
                cmd.Parameters.Add("@Versatz_V", SqlDbType.Float);
                cmd.Parameters.Add("@Heat", SqlDbType.Int);
                cmd.Parameters.Add("@Favorite", SqlDbType.Bit);
                cmd.Parameters.Add("@ID", SqlDbType.Int);
                if (conn.State == ConnectionState.Closed) conn.Open();

                foreach (UpdateSettingsBotton.OffSet row in listOffsets)
                {
                    // Parameters are set by index, so these positions must follow the order of the
                    // Add calls above.
                    cmd.Parameters[0].Value = row.Horizontal;
                    cmd.Parameters[1].Value = row.Vertical;
                    cmd.Parameters[2].Value = row.Heat;
                    cmd.Parameters[3].Value = row.Favorite;
                    cmd.Parameters[4].Value = row.ID;
                    // Each row is its own statement with no transaction: if one fails, the rows
                    // before it stay saved and the rest are skipped.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                writeDebug.WriteDebugLine(ex.Message);
            }
            Close();
        }

        private void btnOffSetCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
