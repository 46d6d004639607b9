/*
 * Shows an error message window whose caption, text and button label are passed in, and closes it
 * when the button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for MBoxErr.xaml
    /// </summary>
    public partial class MBoxErr : Window
    {
        public MBoxErr(string sCaption, string sText, string sButtonText)
        {
            InitializeComponent();
            Caption.Content = sCaption;
            Text.Text = sText;
            btnOK.Content = sButtonText;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
