namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// The settings store of the running profile: reads and writes go to <see cref="Profile"/>,
    /// which the program sets to the connected profile's settings.
    /// </summary>
    public class ProfileStorage : NotifyPropertyChanged, IProfileStorage
    {
        public static ProfileStorage Instance { get; } = new ProfileStorage();

        private PanelStorage _profile = new PanelStorage();

        public PanelStorage Profile
        {
            get { return _profile; }
            set { SetProperty(ref _profile, value ?? new PanelStorage()); }
        }

        public string this[string key]
        {
            get { return _profile[key]; }
            set
            {
                _profile[key] = value;
                RaisePropertyChanged("Item[]");
            }
        }

        public string[] Keys => _profile.Keys;
    }
}
