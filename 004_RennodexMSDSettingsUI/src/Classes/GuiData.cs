/*
 * CommonData lazily creates one shared GuiData on first access and returns that same instance
 * afterwards. GuiData holds bindable view state: ScanTime, starting at 0.1, and ShowMore, whose
 * setter also derives ShowMoreVisibility. Each setter raises PropertyChanged with its property
 * name, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public static class CommonData
    {
        private static GuiData _gui;

        public static GuiData Gui
        {
            get { return _gui ?? (_gui = new GuiData()); }
        }
    }

    public class GuiData : INotifyPropertyChanged
    {
        private bool _showMore;
        private double _scanTime = 0.1;

        private Visibility _showMoreVisibility;

        public GuiData()
        {
            // Going through the setter matters: default(Visibility) is Visible, so without it
            // ShowMoreVisibility would start Visible while ShowMore is false.
            ShowMore = false;
        }

        public bool ShowMore
        {
            get { return _showMore; }
            set
            {
                _showMore = value;
                // true gives Visible and false gives Collapsed; the visibility notification fires
                // before the ShowMore one.
                ShowMoreVisibility = _showMore ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowMore");
            }
        }

        public double ScanTime
        {
            get { return _scanTime; }
            set
            {
                _scanTime = value;
                OnPropertyChanged("ScanTime");
            }
        }

        public Visibility ShowMoreVisibility
        {
            get { return _showMoreVisibility; }
            private set
            {
                _showMoreVisibility = value;
                OnPropertyChanged("ShowMoreVisibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
