/*
 * OnPropertyChanged raises PropertyChanged with the given property name and does nothing when
 * there are no subscribers.
 */
using System.ComponentModel;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>Base of the bindable settings and models: raises PropertyChanged.</summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe on another thread between the test
            // and the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
