/*
 * Shows a draggable dialog for a printer's network settings. The constructor loads the stored
 * address, subnet and gateway octets and the DHCP flag into twelve text boxes and two radio
 * buttons. It then sets the thread culture and loads localized button captions from file-based
 * resources. Every edit to an octet box is filtered so the box keeps a number within 0 to 255. OK
 * sends the fields to the named printer as a raw text command, while Cancel writes the fields to
 * the application settings, saves them and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Resources;
namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for ipsetting.xaml
    /// </summary> 
    public partial class IPSetting : Window
    {
        #region private declaration
        String sLocale = String.Empty;
        String sResources = String.Empty;
        String sPrinterName = String.Empty;
        CultureInfo objCI;
        /// <summary>
        /// Static, so all IPSetting instances share it and each new window replaces it; RM returns
        /// the one from the latest SetResource call, or null before any.
        /// </summary>
        private static System.Resources.ResourceManager rm;
        WPF_smartprinter.Properties.Settings Sett;
        MainWindow reference;
        #endregion
        #region public methods
        public IPSetting(String sLocal, String sPath, MainWindow refWin, String sPrinter)
        {
            InitializeComponent();
            sLocale = sLocal;
            sResources = sPath;
            reference = refWin;
            Sett = new WPF_smartprinter.Properties.Settings();
            sPrinterName = sPrinter;
            // sLocale must be a culture name CultureInfo accepts and sPath must hold the resource
            // files, or GlobalizeApp throws out of the constructor.
            SetValues();
            GlobalizeApp();
        }
        #endregion
        #region Globalization

        public static System.Resources.ResourceManager RM
        {
            get { return rm; }
        }

        //do the globalizing
        private void GlobalizeApp()
        {
            // Order matters: SetUIChanges reads both objCI from SetCulture and rm from
            // SetResource.
            this.SetCulture();
            this.SetResource();
            this.SetUIChanges();
        }
        void SetValues()
        {
            tbIP1.Text = Sett.IP1;
            tbIP2.Text = Sett.IP2;
            tbIP3.Text = Sett.IP3;
            tbIP4.Text = Sett.IP4;
            tbGateway1.Text = Sett.Gateway1;
            tbGateway2.Text = Sett.Gateway2;
            tbGateway3.Text = Sett.Gateway3;
            tbGateway4.Text = Sett.Gateway4;
            tbSubnet1.Text = Sett.Subnet1;
            tbSubnet2.Text = Sett.Subnet2;
            tbSubnet3.Text = Sett.Subnet3;
            tbSubnet4.Text = Sett.Subnet4;

            // Both radio buttons are set explicitly, so exactly one is checked whatever the stored
            // flag.
            if (Sett.DHCP)
            {
                rbDHCP.IsChecked = true;
                rbstatic.IsChecked = false;
            }
            else
            {
                rbDHCP.IsChecked = false;
                rbstatic.IsChecked = true;
            }
        }
        //get the current culture setting anfd redirect to the correct resource file
        private void SetCulture()
        {
            objCI = new CultureInfo(sLocale);
            // This changes the culture of the whole UI thread, not just this window.
            System.Threading.Thread.CurrentThread.CurrentCulture = objCI;
            System.Threading.Thread.CurrentThread.CurrentUICulture = objCI;
        }
        //set resource fle for alternate language  
        private void SetResource()
        {
            // Looks in the sResources folder for "resource.resources" and culture-specific files
            // such as "resource.fr-FR.resources"; null selects the default ResourceSet type.
            rm = System.Resources.ResourceManager.CreateFileBasedResourceManager("resource", sResources, null);
        }
        //set all the labels with the localized language
        private void SetUIChanges()
        {
            // GetString with objCI falls back through parent cultures to the neutral file and
            // returns null when no file has the key.
            btnSetIpOKText.Text = rm.GetString("btnOffSetOK", objCI);
            btnSetIpCancelText.Text = rm.GetString("btnOffSetCancel", objCI);
        }        
        #endregion
        #region Events
        /// <summary>
        /// Rewriting the text inside this handler raises TextChanged again, so each correction is
        /// itself checked once more. Example: typing "300" parses to 300 and becomes "255", which
        /// then parses cleanly and stays.
        /// </summary>
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // check if input is a valid number.
            int i = -1;
            // On failure TryParse sets i to 0, so the range check below never fires for
            // non-numeric text and only the removal applies. Example: typing "a" after "12"
            // removes that one added character, restoring "12".
            if (!int.TryParse(textBox.Text, out i))
            {
                // if not remove unacceptable characters.
                var change = e.Changes.ElementAt(0);
                int added = change.AddedLength;
                int offset = change.Offset;

                // Only the first change is undone; a pure deletion has AddedLength 0, so an
                // emptied box stays empty.
                textBox.Text = textBox.Text.Remove(offset, added);
            }

            // ensure range is between 0 - 255.
            if (i < 0 || i > 255)
                textBox.Text = "255";
        }
        private void btnSetIpCancel_Click(object sender, RoutedEventArgs e)
        {
            // All twelve boxes are copied unchecked into the settings, and Save persists them
            // before the window closes.
            Sett.IP1 = tbIP1.Text;
            Sett.IP2 = tbIP2.Text;
            Sett.IP3 = tbIP3.Text;
            Sett.IP4 = tbIP4.Text;

            Sett.Gateway1 = tbGateway1.Text;
            Sett.Gateway2 = tbGateway2.Text;
            Sett.Gateway3 = tbGateway3.Text;
            Sett.Gateway4 = tbGateway4.Text;

            Sett.Subnet1 = tbSubnet1.Text;
            Sett.Subnet2 = tbSubnet2.Text;
            Sett.Subnet3 = tbSubnet3.Text;
            Sett.Subnet4 = tbSubnet4.Text;

            // IsChecked is a nullable bool, so null counts as not DHCP.
            if (rbDHCP.IsChecked == true)
                Sett.DHCP = true;
            else
                Sett.DHCP = false;

            Sett.Save();
            Close();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //__ Drag window.
            DragMove();
        }

        private void btnSetIpOK_Click(object sender, RoutedEventArgs e)
        {
            string sCommand = string.Empty;
            if (rbstatic.IsChecked == true)
            {
                // Each address is its four boxes joined with dots in box order.
                string sIpAddress = tbIP1.Text + "." + tbIP2.Text + "." + tbIP3.Text + "." + tbIP4.Text;
                string sGateway = tbGateway1.Text + "." + tbGateway2.Text + "." + tbGateway3.Text + "." + tbGateway4.Text;
                string sSubnet = tbSubnet1.Text + "." + tbSubnet2.Text + "." + tbSubnet3.Text + "." + tbSubnet4.Text;

                // Fields go in the order address, subnet mask, gateway, then a fixed tail, and the
                // newline ends the command.
                sCommand = "^NSp," + sIpAddress + "," + sSubnet + "," + sGateway + ",0,Y,300,0,9100" + "\n";
            }
            else
            {
                    // DHCP mode sends a short command with no address fields.
                    sCommand = "^NSd\n";
            }
            // Goes to the printer named at construction; this handler neither saves the settings
            // nor closes the window.
            RawPrinterHelper.SendStringToPrinter(sPrinterName, sCommand);
        }

        private void rbstatic_Checked(object sender, RoutedEventArgs e)
        {
            // Static mode makes all twelve octet boxes editable.
            tbIP1.IsEnabled = true;
            tbIP2.IsEnabled = true;
            tbIP3.IsEnabled = true;
            tbIP4.IsEnabled = true;
            tbSubnet1.IsEnabled = true;
            tbSubnet2.IsEnabled = true;
            tbSubnet3.IsEnabled = true;
            tbSubnet4.IsEnabled = true;
            tbGateway1.IsEnabled = true;
            tbGateway2.IsEnabled = true;
            tbGateway3.IsEnabled = true;
            tbGateway4.IsEnabled = true;
        }

        private void rbDHCP_Checked(object sender, RoutedEventArgs e)
        {
            // DHCP mode locks all twelve boxes, keeping their text for a later switch back to
            // static.
            tbIP1.IsEnabled = false;
            tbIP2.IsEnabled = false;
            tbIP3.IsEnabled = false;
            tbIP4.IsEnabled = false;
            tbSubnet1.IsEnabled = false;
            tbSubnet2.IsEnabled = false;
            tbSubnet3.IsEnabled = false;
            tbSubnet4.IsEnabled = false;
            tbGateway1.IsEnabled = false;
            tbGateway2.IsEnabled = false;
            tbGateway3.IsEnabled = false;
            tbGateway4.IsEnabled = false;
        }
        #endregion
    }
}
