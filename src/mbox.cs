/*
 * Shows a caption, a text and a button label supplied by the caller; the button only closes the
 * window.
 */
using System.Windows;

namespace WPF_smartprinter
{
    /// <summary>
    /// Interaction logic for MBox.xaml
    /// </summary>
    public partial class MBox : Window
    {
        public MBox(string sCaption, string sText, string sButtonText)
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
