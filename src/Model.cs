/*
 * Defines the data the main window binds to: Settings rows with label values and Printer rows,
 * each kept in an ObservableCollection that tells the view when rows are added or removed. The row
 * classes raise no change events, so changing a row's property after binding does not notify the
 * view by itself.
 */
using System.Collections.ObjectModel;

namespace WPF_smartprinter
{
    /// <summary>
    /// One label of the list, as MainWindow.xaml binds it and SendSettings sends it.
    /// </summary>
    public class Settings
    {
        public string sImage { get; set; }
        public string sArtNo { get; set; }
        public string sDescription { get; set; }
        public string sSettings { get; set; }
        public double fHorizontal { get; set; }
        public double fVertical { get; set; }
        public string sType { get; set; }
        public string sToolTip { get; set; }
        public string sTTImage { get; set; }
        public int iHeat { get; set; }
        public bool bSettingsVisible { get; set; }
        public bool bV_Offset { get; set; }
        public double fStopPosition { get; set; }
        public bool bCut { get; set; }
    }

    /// <summary>
    /// DataContext of MainWindow; the label list is grouped by sType in the view.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Readonly and created once, so a binding to SettingsList keeps following the same
        /// instance; refill it with Clear and Add rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<Settings> settingsList = new ObservableCollection<Settings>();

        public ObservableCollection<Settings> SettingsList
        {
            get { return settingsList; }
        }
    }

    public class Printer
    {
        public string Name { get; set; }
        public string Drucker { get; set; }
        public bool isChecked { get; set; }
    }

    public class ModelPrinter
    {
        /// <summary>
        /// Follows the same rule as settingsList: this instance never changes, so the printer list
        /// binding stays attached to it.
        /// </summary>
        private readonly ObservableCollection<Printer> printerList = new ObservableCollection<Printer>();

        public ObservableCollection<Printer> PrinterList
        {
            get { return printerList; }
        }
    }
}
