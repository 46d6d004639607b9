/*
 * Shows an about window with the running assembly's version and a library version supplied by the
 * caller, plus a button that opens a web page.
 */
using System;
using System.Reflection;
using System.Windows;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : Window
    {
        public Info(string sDALVersion)
        {
            InitializeComponent();

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Reads the version of the executing assembly, the program itself.
            Version version = myAssembly.GetName().Version;

            tbProgramVersion.Text = version.ToString();

            tbDLLVersion.Text = sDALVersion;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the URL to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start("http://www.oblerio.com/fv");
        }
    }
}
