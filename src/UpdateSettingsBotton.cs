/*
 * Shows a dialog for editing one stored printer setting row for a given article number and
 * printer: horizontal and vertical offset, heat, stop position and cut flag. The constructor first
 * sets the thread culture and the localized labels. LoadBorder then reads the row from the SQL
 * Server Compact database and fills the text boxes. The clamping properties keep every value
 * inside printer-specific ranges, and the TextChanged handlers push typed values through them as
 * the user types. button1_Click reparses the boxes, writes the row back by ID and copies the
 * values into outSettings; button2_Click closes with a false dialog result.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Resources;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Globalization;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for UpdateSettingsBotton.xaml
    /// </summary>
    public partial class UpdateSettingsBotton : Window
    {
        /// <summary>
        /// sPrinter picks the clamping ranges in every property setter and is the prefix for the
        /// database query, so it must be assigned before any property is set.
        /// </summary>
        private string sArtNo, sPrinter;
        private CultureInfo objCI;
        /// <summary>
        /// Static, so it is shared by all instances and exposed through RM; it stays null until the
        /// first dialog's constructor has run SetResource.
        /// </summary>
        private static System.Resources.ResourceManager rm;
        private String sLocale = String.Empty;
        private String sResources = String.Empty;
        private String sLid = String.Empty;
        /// <summary>
        /// ID of the row LoadBorder read last; the UPDATE in button1_Click targets only this row,
        /// and it stays 0 when no row matched.
        /// </summary>
        private int iID = 0;
        /// <summary>
        /// Parses database values with a comma decimal separator and dot grouping, e.g. the string
        /// "12,5" becomes 12.5.
        /// </summary>
        private NumberFormatInfo provider = new NumberFormatInfo();
        private CultureInfo convert;
        /// <summary>
        /// Owned by the caller: LoadBorder opens it if it is closed, and this class never closes
        /// it.
        /// </summary>
        private System.Data.SqlServerCe.SqlCeConnection conn;
        /// <summary>
        /// The caller's object, filled only after a successful database update.
        /// </summary>
        public Settings outSettings;

        // Wertebereich
        // Smart:
        // waagerecht -47...+47
        // senkrecht -8,5...+8,5

        public UpdateSettingsBotton(string sLocal, string sPath, System.Data.SqlServerCe.SqlCeConnection connDB, string sL_ID, string ArtNo, string Printer, Settings settIn)
        {
            InitializeComponent();

            provider.NumberDecimalSeparator = ",";
            provider.NumberGroupSeparator = ".";

            // SetCulture later replaces this with the culture of sLocale, so button1_Click parses
            // with that locale's separators rather than always German ones.
            convert = new CultureInfo("de-DE"); // Convert string to number guaranteed with , decimalseparator

            sLocale = sLocal;
            outSettings = settIn;
            sLid = sL_ID;
            sResources = sPath;

            sArtNo = ArtNo;
            sPrinter = Printer;

            conn = connDB;

            // Must run before LoadBorder, because the ToString calls there and the TryParse calls
            // in the TextChanged handlers use the thread culture set here.
            GlobalizeApp();

            // Must come after sPrinter is assigned, because the setters clamp against it, and
            // before the checks below, because it sets isCuttable and hasStopPos.
            LoadBorder(sArtNo, sPrinter);

            if (!isCuttable)
            {
                lblCut.Visibility = Visibility.Hidden;
                cbCut.Visibility = Visibility.Hidden;
            }

            if (!hasStopPos)
            {
                // The stop position controls stay visible but disabled, while the cut controls
                // above are hidden entirely.
                lblStopPos.IsEnabled = false;
                tbStopPos.IsEnabled = false;
                lblStopPos.Foreground = Brushes.DarkGray;
            }
        }

        // Properties:
        public static System.Resources.ResourceManager RM
        {
            get { return rm; }
        }

        // Methods:
        private void GlobalizeApp()
        {
            // Order matters: SetUIChanges needs both objCI from SetCulture and rm from
            // SetResource.
            SetCulture();
            SetResource();
            SetUIChanges();
        }

        private void SetCulture()
        {
            // sLocale must be a valid culture name, otherwise the CultureInfo constructor throws
            // and the dialog is never built.
            objCI = new CultureInfo(sLocale);
            // Changes the culture of the calling thread, so formatting and parsing on that thread
            // stay in this locale after the dialog closes, not only inside this window.
            Thread.CurrentThread.CurrentCulture = objCI;
            Thread.CurrentThread.CurrentUICulture = objCI;
            this.convert = objCI;
        }

        private void SetResource()
        {
            // Looks in the sResources directory for resource files with the base name "resource"
            // and a culture suffix; null selects the default ResourceSet type.
            rm = ResourceManager.CreateFileBasedResourceManager("resource", sResources, null);
        }

        private void SetUIChanges()
        {
            // Border:
            lblHor.Content = rm.GetString("dgOffsetColOffsetHorizontal", objCI);
            lblVer.Content = rm.GetString("dgOffsetColOffsetVertical", objCI);
            lblHeat.Content = rm.GetString("dgOffsetColmm", objCI);
            button1.Content = rm.GetString("btnOffSetOK", objCI);
            lblStopPos.Content = rm.GetString("dgStopPos", objCI);
            lblCut.Content = rm.GetString("dgCut", objCI);
            button2.Content = rm.GetString("btnOffSetCancel", objCI);
        }

        // Settings Propterties:
        public double Horizontal
        {
            get
            {
                return _Horizontal;
            }
            set
            {
                // The value is stored first and then clamped to sPrinter's range. For example,
                // 50.0 on smartPrinter becomes 47.0, -120.0 on TP298 becomes -106.0, and any
                // unlisted printer name is held to ±50.
                _Horizontal = value;

                // Compared by exact name here, while LoadBorder matches sPrinter only as a prefix,
                // so a shortened name loads rows but clamps with the default ranges.
                switch (sPrinter)
                {
                    case "smartPrinter":
                        if (_Horizontal > 47.0) _Horizontal = 47.0;
                        if (_Horizontal < -47.0) _Horizontal = -47.0;
                        break;
                    case "TP343":
                        if (_Horizontal > 100.0) _Horizontal = 100.0;
                        if (_Horizontal < -100.0) _Horizontal = -100.0;
                        break;
                    case "TP298":
                        if (_Horizontal > 106.0) _Horizontal = 106.0;
                        if (_Horizontal < -106.0) _Horizontal = -106.0;
                        break;
                    default:
                        if (_Horizontal > 50.0) _Horizontal = 50.0;
                        if (_Horizontal < -50.0) _Horizontal = -50.0;
                        break;
                }
            }
        }

        public double Vertical
        {
            get
            {
                return _Vertical;
            }
            set
            {
                _Vertical = value;

                // smartPrinter allows ±8.5 and every other printer ±10; e.g. 9.0 on smartPrinter
                // becomes 8.5.
                switch (sPrinter)
                {
                    case "smartPrinter":
                        if (_Vertical > 8.5) _Vertical = 8.5;
                        if (_Vertical < -8.5) _Vertical = -8.5;
                        break;
                    case "TP343":
                        if (_Vertical > 10.0) _Vertical = 10.0;
                        if (_Vertical < -10.0) _Vertical = -10.0;
                        break;
                    case "TP298":
                        if (_Vertical > 10.0) _Vertical = 10.0;
                        if (_Vertical < -10.0) _Vertical = -10.0;
                        break;
                    default:
                        if (_Vertical > 10.0) _Vertical = 10.0;
                        if (_Vertical < -10.0) _Vertical = -10.0;
                        break;
                }
            }
        }

        public int Heat
        {
            get
            {
                return _Heat;
            }
            set
            {
                _Heat = value;

                // Only smartPrinter has a lower bound of 0: -3 becomes 0 and 25 becomes 18, while
                // TP298 allows ±10 and the others ±50.
                switch (sPrinter)
                {
                    case "smartPrinter":
                        if (_Heat > 18) _Heat = 18;
                        if (_Heat < 0) _Heat = 0;
                        break;
                    case "TP343":
                        if (_Heat > 50) _Heat = 50;
                        if (_Heat < -50) _Heat = -50;
                        break;
                    case "TP298":
                        if (_Heat > 10) _Heat = 10;
                        if (_Heat < -10) _Heat = -10;
                        break;
                    default:
                        if (_Heat > 50) _Heat = 50;
                        if (_Heat < -50) _Heat = -50;
                        break;
                }
            }
        }

        public double StopPosition
        {
            get
            {
                return _StopPosition;
            }
            set
            {
                _StopPosition = value;

                // Any printer other than smartPrinter forces 0 whatever is entered; smartPrinter
                // allows 0 to 40, e.g. 55 becomes 40.
                switch (sPrinter)
                {
                    case "smartPrinter":
                        if (_StopPosition > 40.0) _StopPosition = 40.0;
                        if (_StopPosition < 0.0) _StopPosition = 0.0;
                        break;
                    default:
                        _StopPosition = 0.0;
                        break;
                }
            }
        }

        /// <summary>
        /// Not clamped; it is set from the database in LoadBorder and from cbCut in button1_Click.
        /// </summary>
        public Boolean Cut { get; set; }

        // inner:
        private double _Horizontal = 0.0;
        private double _Vertical = 0.0;
        private int _Heat = 0;
        private double _StopPosition = 0.0;


        /// <summary>
        /// A standalone value holder with the same ranges as the dialog's properties, keyed on its
        /// own Drucker property instead of sPrinter.
        /// </summary>
        public class OffSet
        {
            //MemberVariables
            private double _Horizontal = 0.0;
            private double _Vertical = 0.0;
            private int _Heat = 0;

            public int ID { get; set; }
            public String Desc { get; set; }
            public Boolean Favorite { get; set; }
            /// <summary>
            /// Assign Drucker before the offsets and heat, because each setter clamps when
            /// assigned; while Drucker is null the switch takes the default ranges of ±50, ±10 and
            /// ±50.
            /// </summary>
            public String Drucker { get; set; }

            public double Horizontal
            {
                get
                {
                    return _Horizontal;
                }
                set
                {
                    _Horizontal = value;

                    switch (Drucker)
                    {
                        case "smartPrinter":
                            if (_Horizontal > 47.0) _Horizontal = 47.0;
                            if (_Horizontal < -47.0) _Horizontal = -47.0;
                            break;
                        case "TP343":
                            if (_Horizontal > 100.0) _Horizontal = 100.0;
                            if (_Horizontal < -100.0) _Horizontal = -100.0;
                            break;
                        case "TP298":
                            if (_Horizontal > 106.0) _Horizontal = 106.0;
                            if (_Horizontal < -106.0) _Horizontal = -106.0;
                            break;
                        default:
                            if (_Horizontal > 50.0) _Horizontal = 50.0;
                            if (_Horizontal < -50.0) _Horizontal = -50.0;
                            break;
                    }
                }
            }

            public double Vertical
            {
                get
                {
                    return _Vertical;
                }
                set
                {
                    _Vertical = value;

                    switch (Drucker)
                    {
                        case "smartPrinter":
                            if (_Vertical > 8.5) _Vertical = 8.5;
                            if (_Vertical < -8.5) _Vertical = -8.5;
                            break;
                        case "TP343":
                            if (_Vertical > 10.0) _Vertical = 10.0;
                            if (_Vertical < -10.0) _Vertical = -10.0;
                            break;
                        case "TP298":
                            if (_Vertical > 10.0) _Vertical = 10.0;
                            if (_Vertical < -10.0) _Vertical = -10.0;
                            break;
                        default:
                            if (_Vertical > 10.0) _Vertical = 10.0;
                            if (_Vertical < -10.0) _Vertical = -10.0;
                            break;
                    }
                }
            }

            public int Heat
            {
                get
                {
                    return _Heat;
                }
                set
                {
                    _Heat = value;

                    switch (Drucker)
                    {
                        case "smartPrinter":
                            if (_Heat > 18) _Heat = 18;
                            if (_Heat < 0) _Heat = 0;
                            break;
                        case "TP343":
                            if (_Heat > 50) _Heat = 50;
                            if (_Heat < -50) _Heat = -50;
                            break;
                        case "TP298":
                            if (_Heat > 10) _Heat = 10;
                            if (_Heat < -10) _Heat = -10;
                            break;
                        default:
                            if (_Heat > 50) _Heat = 50;
                            if (_Heat < -50) _Heat = -50;
                            break;
                    }
                }
            }
        }

        // TextboxInput:
        private double tmpHorizontal, tmpVertical, tmpStopPos;
        /// <summary>
        /// Both default to true, so the cut and stop position controls stay usable when LoadBorder
        /// finds no row.
        /// </summary>
        private bool isCuttable = true, hasStopPos = true;

        private void tbHor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is written back only when the value was clamped, so a decimal separator
            // being typed stays in the box.
            if (Double.TryParse(tbHor.Text, out tmpHorizontal))
            {
                Horizontal = tmpHorizontal;
                // Example: typing 60 for smartPrinter clamps Horizontal to 47, so the box shows
                // "47"; that write raises TextChanged again, which parses 47 and stops because
                // nothing is clamped.
                if (Horizontal != tmpHorizontal)
                    tbHor.Text = Horizontal.ToString();
            }
        }

        private void tbVer_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Double.TryParse(tbVer.Text, out tmpVertical))
            {
                Vertical = tmpVertical;
                if (Vertical != tmpVertical)
                    tbVer.Text = Vertical.ToString();
            }
        }

        private void tbHeat_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Int32.TryParse(tbHeat.Text, out tmpHeat))
            {
                Heat = tmpHeat;
                // Unlike the other handlers, this writes the text back after every successful
                // parse, so forms such as "007" or "+7" turn into "7".
                tbHeat.Text = Heat.ToString();
            }
        }

        private void tbStopPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Double.TryParse(tbStopPos.Text, out tmpStopPos))
            {
                // For any printer other than smartPrinter, the setter turns every typed value into
                // 0, so the box is reset to 0.
                StopPosition = tmpStopPos;
                if (StopPosition != tmpStopPos)
                    tbStopPos.Text = StopPosition.ToString();
            }
        }

        private int tmpHeat;
        private void cbCut_Checked(object sender, RoutedEventArgs e)
        {

        }

        // Sub LoadBorder:
        // Usage: loads necessary values from given DBConnection and corresponding
        // ArtNo and Printer
        // Parameter:
        // String sArtNo
        // String sPrinter, valid inputs are: "smartPrinter", "TP343", "TP298"
        // Return-Value: none
        //
        // Load all values from the Database for the specified condition (see parameter)
        private void LoadBorder(string sArtNo, string sPrinter)
        {
            // Query:
            SqlCeCommand cmd = new SqlCeCommand();
            // LIKE with sPrinter plus "%" is a prefix match, e.g. "TP" selects both TP343 and
            // TP298 rows, which are ordered by printer and article number.
            cmd.CommandText = "SELECT ID, ArtNo, Versatz_H, Versatz_V, Drucker, Heat, Favorite, Stop_Position, Cut, isCuttable, hasStop_Position FROM Settings WHERE Drucker LIKE @Drucker AND ArtNo = @ArtNo ORDER BY Drucker, ArtNo";
            cmd.Parameters.AddWithValue("@Drucker", sPrinter + "%");
            // A null article number is sent as an empty string so that the parameter always has a
            // value.
            cmd.Parameters.AddWithValue("@ArtNo", sArtNo ?? String.Empty);
            cmd.Connection = conn;

            // Open Connection:
            if (conn.State == System.Data.ConnectionState.Closed) conn.Open();

            SqlCeDataReader reader = cmd.ExecuteReader();

            try
            {
                // Every matching row overwrites the fields and boxes, so the last row in query
                // order wins; with no row the defaults and iID 0 remain.
                while (reader.Read())
                {
                    // The provider matters only for values that come back as strings; numeric
                    // column values are converted directly.
                    Horizontal = Convert.ToDouble( reader[2], provider);
                    Vertical = Convert.ToDouble( reader[3], provider );
                    // Stored values pass through the clamping setters too, so an out-of-range
                    // value in the table is shown already clamped.
                    Heat = Convert.ToInt32( reader[5], provider );
                    iID = Convert.ToInt32( reader[0]);
                    StopPosition = Convert.ToDouble( reader[7], provider );
                    // Integer flag columns map nonzero to true and 0 to false.
                    Cut = Convert.ToBoolean(Convert.ToInt32( reader[8]));
                     isCuttable = Convert.ToBoolean(Convert.ToInt32( reader[9]));
                     hasStopPos = Convert.ToBoolean(Convert.ToInt32( reader[10]));
                    
                    // Setting the boxes raises their TextChanged handlers, which reparse the text
                    // under the current culture and set the same values again.
                    tbVer.Text = Vertical.ToString();
                    tbHor.Text = Horizontal.ToString();
                    tbHeat.Text = Heat.ToString();
                    tbStopPos.Text = StopPosition.ToString();
                    cbCut.IsChecked = Cut;
                     
                }
            }
            finally
            {
                // Closes the reader and disposes the command even when a conversion throws; the
                // exception still reaches the constructor.
                reader.Close();
                cmd.Dispose();
            }
        }

        // Sub button1_Click:
        // Usage: On Click handle for Button 1 (= Update data)
        // Parameter:
        // object sender (unused)
        // RoutedEventArgs e (unused)
        // Return-Value: none
        //
        // Update database with new values (from the user input): needs to be checked,
        // that the output values are in the correct ranges. Additionally the outSetting param
        // is used to get the input back to the calling screen.
        private void button1_Click(object sender, RoutedEventArgs e)
        {

            // Parses with convert's number format and NumberStyles.Float, which allows a sign, a
            // decimal separator and an exponent but no group separators; if parsing fails, the
            // last value held by the property is kept.
            if (Double.TryParse(tbHor.Text, NumberStyles.Float, convert.NumberFormat, out tmpHorizontal))
            {
                Horizontal = tmpHorizontal;
                tbHor.Text = Horizontal.ToString();
            }

            if (Double.TryParse (tbVer.Text, NumberStyles.Float, convert.NumberFormat, out tmpVertical)) 
            {
                Vertical = tmpVertical;          
                tbVer.Text = Vertical.ToString();      
            }

            // With NumberStyles.Float an integer may carry a separator only with zero fractional
            // digits: under de-DE "12,0" gives 12, but "12,5" fails and Heat is left unchanged.
            if (Int32.TryParse(tbHeat.Text, NumberStyles.Float, convert.NumberFormat, out tmpHeat))
            {
                Heat = tmpHeat;
                tbHeat.Text = Heat.ToString();
            }

            // IsChecked is nullable, so an indeterminate or null state counts as false.
            if (cbCut.IsChecked == true )
            {
                Cut = true;
            }
            else
            {
                Cut = false;
            }

            if (Double.TryParse(tbStopPos.Text, NumberStyles.Float, convert.NumberFormat, out tmpStopPos))
            {
                StopPosition = tmpStopPos;
                tbStopPos.Text = StopPosition.ToString();
            }


            // DB-Update Query:
            SqlCeCommand cmd = new SqlCeCommand();

            cmd.Connection = conn;

            cmd.CommandText = "UPDATE Settings SET Versatz_H = @Versatz_H, Versatz_V = @Versatz_V, Heat = @Heat, Stop_Position = @StopPos, Cut = @Cut WHERE ID = @ID";
            // Parameters are added in this order and filled by index below, so both lists must
            // stay in the same order.
            cmd.Parameters.Add("@Versatz_H", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@Versatz_V", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@Heat", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@StopPos",System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@Cut", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int);
          

            // The values come from the properties and are therefore already clamped.
            cmd.Parameters[0].Value = Horizontal;
            cmd.Parameters[1].Value = Vertical;
            cmd.Parameters[2].Value = Heat;
            cmd.Parameters[3].Value = StopPosition;
            cmd.Parameters[4].Value = Cut;
            cmd.Parameters[5].Value = iID;
            // --

            // Execute Query:
            // A failed update is shown and the dialog stays open, so nothing unsaved is handed back.
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                cmd.Dispose();
            }

            // Set only after a successful update; this requires the window to have been opened
            // with ShowDialog.
            this.DialogResult = true;

            // Hands the saved values back to the caller through the object passed to the
            // constructor.
            this.outSettings.fHorizontal = Horizontal;
            this.outSettings.fVertical = Vertical;
            this.outSettings.fStopPosition = StopPosition;
            this.outSettings.bCut = Cut;
            this.outSettings.iHeat = Heat;

            Close();
        }

        // Sub button2_Click
        // Usage: On Click handle for Button 2 (Cancel)
        // Parameter:
        // object sender (unused)
        // RoutedEventArgs e (unused)
        // Return-Value: none
        //
        // Stop Operation: close form is the standard regarding this issue (no changes made yet)
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // outSettings and the database are left untouched, even if typing has already changed
            // the properties.
            this.DialogResult = false;
            Close();
        }

    }
}
