/*
 * Gives tag objects change notification: the PropertyChanged event is backed by a delegate field
 * marked NonSerialized, so serializing a tag leaves its subscribers out.
 */
using System;
using System.ComponentModel;

namespace Rennodex.MSD.Settings.UI
{
    public class BaseTag : INotifyPropertyChanged
    {
        [NonSerialized]
        private PropertyChangedEventHandler _PropertyChanged;

        private int _number;

        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
                // Raised on every assignment, even when the new value equals the old one.
                OnPropertyChanged("Number");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this._PropertyChanged += value; }
            remove { this._PropertyChanged -= value; }
        }

        [Localizable(false)]
        protected void OnPropertyChanged(string propertyName)
        {
            if (_PropertyChanged != null) _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
