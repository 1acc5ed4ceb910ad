/*
 * Binds a WPF editing control to an MSDCompareSettings object taken from its DataContext. On each
 * DataContext change, the control stores the object in Settings, which raises PropertyChanged. If
 * the object really is an MSDCompareSettings, the rules editor also gets a fresh RulesViewModel
 * built from its Rules. The View set by the host is passed on to the selector child control.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.A4MSD.ChannelBuilder.UI.Classes;

namespace Rennodex.Analytic31.MSDCompare.SettingsEdit
{
    public partial class MSDCompareSettingsEditControl : INotifyPropertyChanged
    {
        private MSDCompareSettings _settings;
        private IAnalytic31View _view;

        public event Action<bool> DataValidChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public MSDCompareSettingsEditControl()
        {
            InitializeComponent();
            DataContextChanged += MSDCompareSettingsEditControlDataContextChanged;
        }

        void MSDCompareSettingsEditControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type or null yields null here, so Settings becomes null.
            var settings = DataContext as MSDCompareSettings;
            Settings = settings;
            // Returning early leaves rulesEdit with whatever view model it had before, since only
            // a non-null settings object replaces it.
            if (settings == null) return;
            rulesEdit.RulesViewModel = new RulesViewModel(settings.Rules, true, false, false);
        }

        public MSDCompareSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                // Raised on every assignment, even when the same object is assigned again.
                OnPropertyChanged("Settings");
            }
        }

        public IAnalytic31View View
        {
            get { return _view; }
            set
            {
                _view = value;
                // The selector child is kept pointed at the same view as this control.
                selector.View = value;
            }
        }
        public void RegisterIn(UniversalStorage storage)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
