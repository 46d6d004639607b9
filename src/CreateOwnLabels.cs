/*
 * A WPF window that defines a custom label: a description, a chosen settings (.sds) file, an
 * optional JPG picture, horizontal and vertical offsets, a printer and a heat value. The
 * constructor stores the locale and resource folder before GlobalizeApp runs, because that step
 * sets the thread culture, builds the file-based ResourceManager and fills every caption and
 * message from it. The offsets and heat live in fields that are mirrored into text boxes in both
 * directions. Confirming copies the files under the common application data folder, inserts one
 * row into the Own table over the shared connection, and closes the window only if the insert
 * succeeds.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Threading;
using System.Resources;
using Ionic.Zip;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;
using Microsoft.Win32;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaktionslogik für CreateOwnLabels.xaml
    /// </summary>
    public partial class CreateOwnLabels : System.Windows.Window
    {
        private CultureInfo objCI;
        /// <summary>
        /// Static, so each new window replaces it, and RM returns whichever manager the most
        /// recently constructed window created.
        /// </summary>
        private static ResourceManager rm;
        private double dVertical = 0;
        private double dHorizontal = 0;
        private int iHeat = 0;
        /// <summary>
        /// Culture name passed to the constructor; SetCulture builds objCI from it, and all text
        /// lookups and number conversions then follow that culture.
        /// </summary>
        private string sLocale = string.Empty;
        private string sResources = string.Empty;
        /// <summary>
        /// Full path of the chosen .sds file; it stays empty until a dialog choice is confirmed,
        /// and OK refuses to continue while it is empty.
        /// </summary>
        private string sPathSettings = string.Empty;
        /// <summary>
        /// Starts as the path the user picked, then is replaced by the path of the copy in the
        /// pictures folder; if no picture is chosen it stays empty and is stored that way.
        /// </summary>
        private string sPathPic = string.Empty;
        private string sDescription = string.Empty;
        private string sMessageNoDesc = string.Empty;
        private string sMessageNoSDS = string.Empty;
        private string sMessageSDSExists = string.Empty;
        OpenFileDialog ofSDS;
        OpenFileDialog ofPic;
        SqlCeConnection conn;
        MainWindow reference;
        private DebugWriter writeDebug;

        /// <summary>
        /// InitializeComponent must run before GlobalizeApp, because SetUIChanges writes into the
        /// controls it creates.
        /// </summary>
        public CreateOwnLabels(string sLocal, string sPath, MainWindow refWin, SqlCeConnection connDB, DebugWriter _writeDebug)
        {
            writeDebug = _writeDebug;
            sLocale = sLocal;
            conn = connDB;
            sResources = sPath;
            InitializeComponent();
            GlobalizeApp();
            reference = refWin;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public static ResourceManager RM
        {
            get
            {
                return rm;
            }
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
            // Looks for resource files named from the base name "resource" in the folder given as
            // sPath.
            rm = ResourceManager.CreateFileBasedResourceManager("resource", sResources, null);
        }

        private void SetUIChanges()
        {
            btnCreateOwnOKText.Text = rm.GetString("btnOffSetOK", objCI);
            btnCreateOwnCancelText.Text = rm.GetString("btnOffSetCancel", objCI);
            btnPathOKText.Text = rm.GetString("btnSelectPathText", objCI);
            btnPicOKText.Text = rm.GetString("btnSelectPathText", objCI);
            lblDescription.Content = rm.GetString("lblDescription", objCI);
            lblPathtoSDS.Content = rm.GetString("lblPathtoSDS", objCI);
            lblPathtoPic.Content = rm.GetString("lblPathToPic", objCI);
            lblHorizontal.Content = rm.GetString("lblHorizontal", objCI);
            lblVertical.Content = rm.GetString("lblVertical", objCI);
            lblPrinter.Content = rm.GetString("dgOffSetColDrucker", objCI);
            lblHeat.Content = rm.GetString("dgOffsetColmm", objCI);
            sMessageNoDesc = rm.GetString("messNoDescription", objCI);
            sMessageNoSDS = rm.GetString("messNoSDS", objCI);
            sMessageSDSExists = rm.GetString("messSDSExists", objCI);
        }

        public double Vertical
        {
            get { return dVertical; }
            // Writing the text box raises its TextChanged handler, which parses the value straight
            // back into the field.
            set { dVertical = value; txtNumVertical.Text = value.ToString(); }
        }

        public double Horizontal
        {
            get { return dHorizontal; }
            set { dHorizontal = value; txtNumHorizontal.Text = value.ToString(); }
        }

        public int Heat
        {
            get { return this.iHeat; }
            set { iHeat = value; txtNumHeat.Text = value.ToString(); }
        }

        private void cmdUpHorizontal_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves the offset by 0.1, for example 0.3 to 0.4. The text is formatted
            // with the thread culture, so a culture that uses a decimal comma shows "0,4".
            Horizontal = Horizontal + 0.1;
        }

        private void cmdDownHorizontal_Click(object sender, RoutedEventArgs e)
        {
            Horizontal = Horizontal - 0.1;
        }

        private void cmdUpVertical_Click(object sender, RoutedEventArgs e)
        {
            Vertical = Vertical + 0.1;
        }

        private void cmdDownVertical_Click(object sender, RoutedEventArgs e)
        {
            Vertical = Vertical - 0.1;
        }

        private void cmdUpHeat_Click(object sender, RoutedEventArgs e)
        {
            // Heat moves in whole steps of 1 and has no upper or lower bound here.
            Heat = Heat + 1;
        }

        private void cmdDownHeat_Click(object sender, RoutedEventArgs e)
        {
            Heat = Heat - 1;
        }

        private void txtNumHorizontal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TryParse sets the field to 0 when it fails. For example, typing "abc" or clearing
            // the box makes dHorizontal 0 and rewrites the text as "0"; that rewrite fires this
            // handler once more, parses cleanly and stops.
            if (!double.TryParse(txtNumHorizontal.Text, out dHorizontal)) txtNumHorizontal.Text = dHorizontal.ToString();
        }

        private void txtNumVertical_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!double.TryParse(txtNumVertical.Text, out dVertical)) txtNumVertical.Text = dVertical.ToString();
        }

        private void txtNumHeat_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!int.TryParse(txtNumHeat.Text, out iHeat)) txtNumHeat.Text = iHeat.ToString();
        }

        private void btnCreateOwnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnPathOK_Click(object sender, RoutedEventArgs e)
        {
            ofSDS = new OpenFileDialog();

            // Pre-filling "*.sds" makes the dialog list files with that extension at first.
            ofSDS.FileName = "*.sds";
            // The path is taken only when the user confirms the dialog.
            if (ofSDS.ShowDialog() == true && !string.IsNullOrEmpty(ofSDS.FileName))
            {
                sPathSettings = ofSDS.FileName;
                tbPathtoSDS.Text = sPathSettings;
            }
        }

        private void btnPicOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofPic = new OpenFileDialog();
                ofPic.Filter = "*.jpg|*.jpg";
                ofPic.Multiselect = false;
                ofPic.ShowDialog();
                if (!string.IsNullOrEmpty(ofPic.FileName))
                {
                    sPathPic = ofPic.FileName;
                    tbPathtoPic.Text = sPathPic;
                    // Splitting on backslashes keeps the bare file name as the last element, for
                    // example "C:\img\logo.jpg" gives "logo.jpg".
                    string[] directories = sPathPic.Split("\\".ToCharArray());
                    string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\pictures\\";
                    if (!Directory.Exists(sFolder))
                    {
                        Directory.CreateDirectory(sFolder);
                    }
                    string sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\pictures\\" + directories[directories.Length - 1];
                    // Overwrites any picture of the same name already in the pictures folder. Any
                    // I/O error here is reported in a message box instead of being thrown.
                    File.Copy(sPathPic, sPath, true);
                    sPathPic = sPath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCreateOwnOK_Click(object sender, RoutedEventArgs e)
        {
            string newSetting = "";
            MBox mBoxNoDesc = new MBox("", sMessageNoDesc, "OK");
            MBox mBoxNoSDS = new MBox("", sMessageNoSDS, "OK");
            // Checks are ordered: a missing description is reported first, and the settings path
            // is checked only once a description exists.
            if (string.IsNullOrEmpty(tbDescription.Text)) mBoxNoDesc.ShowDialog();
            else if (string.IsNullOrEmpty(sPathSettings)) mBoxNoSDS.ShowDialog();
            else
            {
                sDescription = tbDescription.Text;
                //write new setting into Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\own"
                if (File.Exists(sPathSettings))
                {
                    string[] directories = sPathSettings.Split("\\".ToCharArray());
                    newSetting = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\Own\\" +
                                                    directories[directories.Length - 1];
                    // CreateDirectory does nothing when the folder already exists, so the copy
                    // below always has a target folder.
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\OBLERIO\\Printer Settings\\settings\\Own");
                    //copy sds only if it is not already in the target directory
                    if(sPathSettings != newSetting)
                        File.Copy(sPathSettings, newSetting, true);
                    //Inserting Entry in Database
                    SqlCeCommand cmd = new SqlCeCommand();

                    cmd.Connection = conn;
                    cmd.CommandText = "INSERT INTO Own ([File],Description,Bild,Versatz_H,Versatz_V,Drucker,Heat) " +
                                        "VALUES (@File,@Desc,@Bild,@Versatz_H,@Versatz_V,@Drucker,@Heat)";
                    cmd.Parameters.Add("@File", System.Data.SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Desc", System.Data.SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Bild", System.Data.SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Versatz_H", System.Data.SqlDbType.Float);
                    cmd.Parameters.Add("@Versatz_V", System.Data.SqlDbType.Float);
                    cmd.Parameters.Add("@Drucker", System.Data.SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Heat", System.Data.SqlDbType.Int);
                    // Stores the path relative to the settings folder, for example
                    // "\Own\label.sds", not the full copied path.
                    cmd.Parameters[0].Value = "\\Own\\" + directories[directories.Length - 1];
                    cmd.Parameters[1].Value = sDescription;
                    cmd.Parameters[2].Value = sPathPic;
                    // These conversions use the thread culture, the same one the TextChanged
                    // handlers parsed with.
                    cmd.Parameters[3].Value = Convert.ToDouble(txtNumHorizontal.Text);
                    cmd.Parameters[4].Value = Convert.ToDouble(txtNumVertical.Text);
                    // Takes the display text of the selected printer entry, which is expected to
                    // be a ComboBoxItem.
                    cmd.Parameters[5].Value = (cBPrinter.SelectedValue as ComboBoxItem).Content.ToString();
                    cmd.Parameters[6].Value = Convert.ToInt32(txtNumHeat.Text);
                    // The connection is opened only if it is closed, and it is left open
                    // afterwards for the other code that shares it.
                    if (this.conn.State == ConnectionState.Closed) this.conn.Open();
                    // A failed insert is shown and the window stays open.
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
                        // Runs on both success and failure, so the command is released even when
                        // the handler returns early.
                        cmd.Dispose();
                    }
                    this.Close();
                }
            }
        }
    }
}
