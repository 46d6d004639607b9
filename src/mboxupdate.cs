/*
 * Asks the user whether to update and, on confirmation, downloads an update archive into the temp
 * folder while showing progress. When the download completes, every entry is extracted into the
 * temp folder, the last extracted file is started and the application shuts down. Any failure
 * hides the progress controls and shows the error message instead.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Data.SqlServerCe;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for MBoxUpdate.xaml
    /// </summary>
    public partial class MBoxUpdate : Window
    {
        public MBoxUpdate(string sCaption, string sText, string sButtonOKText, string sButtonCancelText )
        {
            InitializeComponent();
            Caption.Content = sCaption;
            Text.Text = sText;
            btnUpdateOK.Content = sButtonOKText;
            btnUpdateCancel.Content = sButtonCancelText;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The progress controls appear only once the download starts.
            pgDown.Visibility = Visibility.Visible;
            lblProg.Visibility = Visibility.Visible;

            // Download the update package:
            System.Net.WebClient webClient = new System.Net.WebClient();
            // Gives the proxy the credentials of the logged-on user.
            webClient.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            Uri url = new Uri(@"http://updates.example/download/Printer_Settings.zip");
            // Returns at once; progress and completion are reported later through the handlers
            // registered above.
            webClient.DownloadFileAsync(url, System.IO.Path.GetTempPath() + "Printer_Settings.zip");
        }

        private void webClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            string sFileName = string.Empty;

            try
            {
                // A failed download is reported, not an archive left from an earlier one opened.
                if (e.Error != null)
                    throw e.Error;
                // Reads the archive from the same temp path that btnOK_Click downloaded to.
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(System.IO.Path.GetTempPath() + "Printer_Settings.zip"))
                {
                    foreach (Ionic.Zip.ZipEntry entry in zip)
                    {
                        // extract the files
                        entry.Extract(System.IO.Path.GetTempPath(), Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        // When the loop ends, sFileName holds the last entry's name, and that file
                        // is the one started below.
                        sFileName = entry.FileName;
                    }
                }
                System.Diagnostics.Process.Start(System.IO.Path.GetTempPath() + sFileName);
                // Reached only when Process.Start returned without throwing.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                pgDown.Visibility = Visibility.Hidden;
                lblProg.Visibility = Visibility.Hidden;
                MessageBox.Show(ex.Message);
            }
        }

        private void webClient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            pgDown.Value = e.ProgressPercentage;
            // Integer division gives kilobytes, e.g. 2,560,000 of 5,120,000 bytes shows "2500/5000
            // kByte".
            lblProg.Content = (e.BytesReceived / 1024).ToString() + "/" + (e.TotalBytesToReceive / 1024).ToString() + " kByte";
            pgDown.UpdateLayout();
            lblProg.UpdateLayout();
        }

        private void btnUpdateCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without downloading anything.
            Close();
        }
    }
}
