/*
 * Holds progress state (visibility, maximum, position and text) for data binding and raises
 * PropertyChanged on every assignment. Common creates one shared instance in Init.
 */
using System.ComponentModel;
using CommonEngineEx;

namespace CommonEngineEx.Classes
{
    public class Progress : INotifyPropertyChanged
    {
        #region IsVisible
        private bool _isVisible;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Raised even when the value is unchanged, so each assignment refreshes bound
                // views.
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        #endregion
        #region Max
        private int _max;

        public int Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
                OnPropertyChanged("Max");
            }
        }

        #endregion
        #region Position
        private int _position;

        /// <summary>
        /// Nothing keeps Position within 0..Max; callers must do that themselves.
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        #endregion
        #region Text
        private string _text;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a handler is attached, and the name passed must match the property
        /// exactly for bindings to update.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
