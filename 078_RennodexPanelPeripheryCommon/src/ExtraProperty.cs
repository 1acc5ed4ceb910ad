/*
 * Describes an extra value with a display name and a key. It either stores the value itself or
 * forwards reads and writes to delegates supplied by its owner. With a Setter attached, writes to
 * Value raise no change event, so the owner calls RaiseChanged when the backing data changes. The
 * delegates are excluded from binary and XML serialization, so a restored instance uses its stored
 * value until new delegates are attached.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.Periphery.Common
{
    [Serializable]
    public class ExtraProperty : NotifyPropertyChanged
    {
        [NonSerialized]
        private Func<object> _getter;
        [NonSerialized]
        private Action<object> _setter;
        private object _value;
        private string _name;
        private string _key;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        [XmlIgnore]
        public Func<object> Getter {
            // The getter is private, so outside code can attach a delegate but cannot read it
            // back.
            private get { return _getter; }
            set { _getter = value; }
        }

        [XmlIgnore]
        public Action<object> Setter
        {
            private get { return _setter; }
            set { _setter = value; }
        }

        public object Value {
            get
            {
                return Getter == null ? _value : Getter();
            }
            set
            {
                if (Setter != null)
                {
                    Setter(value);
                }
                else
                {
                    SetProperty(ref _value, value);
                }
            }
        }

        /// <summary>
        /// Notifies views that Value changed without touching any data. This is needed when Value
        /// comes through Getter and changes elsewhere.
        /// </summary>
        public void RaiseChanged()
        {
            RaisePropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Starts true. Its setter raises no change notification, unlike the other properties here.
        /// </summary>
        private bool _isActiveByDefault = true;
        public bool IsActiveByDefault
        {
            get
            {
                return _isActiveByDefault;
            }
            set
            {
                _isActiveByDefault = value;
            }
        }
    }
}
