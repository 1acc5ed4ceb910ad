using System.ComponentModel;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Base of the bindable classes: raises PropertyChanged for the name given.
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
