using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    /// <summary>
    /// Name of the instrument method last loaded into the instruments, for the panel to show; the
    /// change is announced through PropertyChanged.
    /// </summary>
    public class LastMethodHelper : NotifyPropertyChanged
    {
        public static LastMethodHelper Instance { get; } = new LastMethodHelper();

        private string _lastMethod;

        public string LastMethod
        {
            get => _lastMethod;
            set => SetProperty(ref _lastMethod, value);
        }
    }
}
