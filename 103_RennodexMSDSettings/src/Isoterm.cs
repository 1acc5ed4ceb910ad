/*
 * Holds one isoterm's value, time and speed, and raises PropertyChanged on every assignment, even
 * when the value is unchanged. DirectInput listens to these notifications and rewrites the same
 * properties during its checks, which is why its handlers are detached around those writes. The
 * constructor with arguments goes through the setters, but no listeners can exist yet at that
 * point.
 */
using System;
using System.ComponentModel;

namespace Rennodex.MSD.Settings
{
    [Serializable]
    public class Isoterm : INotifyPropertyChanged
    {
        public Isoterm()
        {
        }

        public Isoterm(double value, double time, double speed)
        {
            Value = value;
            Time = time;
            Speed = speed;
        }
        
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        private double _time;
        public double Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }

        private double _speed;
        public double Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// Handlers are excluded from serialization, so they have to be re-attached after loading.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [Localizable(false)]
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
