/*
 * Adapts an instrument Param so that each of its five values (Measured, Controlled, Assigned,
 * Wrong, AllowableValue) either lives in a private backing field or is routed through getter and
 * setter delegates, which PropertyCollector points at a property of a device object. A value
 * property reads through its getter delegate when one is set and writes through its setter
 * delegate when one is set; otherwise it uses the field. Every write raises PropertyChanged for
 * the wrapper's own property. A property map turns change notices raised under the device's
 * property names into notices for the wrapper's properties.
 */
namespace Rennodex.Panel.MelsaNia.Helpers
{
    using System;
    using System.Collections.Generic;
    using Rennodex.Panel.Common;
    using Rennodex.Panel.MelsaNia.Model;

    public class ParamPropertyWrapper : Param
    {
        /// <summary>
        /// Backing fields are used only while the matching delegate is null. Getter and setter are
        /// independent, so with only a getter set, writes land in the field but reads come from the
        /// delegate.
        /// </summary>
        private object _measured;
        private object _controlled;
        private object _assigned;
        private object _allowable;
        private bool _wrong;
        private Func<object> _measuredGetter;
        private Action<object> _measuredSetter;
        private Func<object> _controlledGetter;
        private Action<object> _controlledSetter;
        private Func<object> _assignedGetter;
        private Action<object> _assignedSetter;
        private Action<bool> _wrongSetter;
        private Func<bool> _wrongGetter;
        private Action<object> _allowableSetter;
        private Func<object> _allowableGetter;
        private IDevice _ownerDevice;
        /// <summary>
        /// Maps a device property name to the wrapper property to announce. There is one entry per
        /// device name, and a later SetPropertyMap call for the same name overwrites the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<string, string> _propertyMap = new Dictionary<string, string>();

        /// <summary>
        /// These names are passed to SetProperty for the Allowable delegates and the owner device.
        /// They are public mutable fields, so changing them changes which property name those
        /// notices carry.
        /// </summary>
        public string AllowableSetterPropertyName = "AllowableSetter";
        public string AllowableGetterPropertyName = "AllowableGetter";
        public string OwnerDevicePropertyName = "OwnerDevice";

        /// <summary>
        /// Both constructors pass everything except ownerDevice to the Param base and keep
        /// ownerDevice for OwnerDevice. They differ only in taking a ParamInfos set or a single
        /// ParamInfo.
        /// </summary>
        internal ParamPropertyWrapper(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner, IDevice ownerDevice)
            : base(deviceId, deviceNumber, paramId, infos, owner)
        {
            _ownerDevice = ownerDevice;
        }

        internal ParamPropertyWrapper(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner, IDevice ownerDevice)
            : base(deviceId, deviceNumber, paramId, info, owner)
        {
            _ownerDevice = ownerDevice;
        }

        public Func<object> MeasuredGetter
        {
            get
            {
                return _measuredGetter;
            }
            set
            {
                SetProperty(ref _measuredGetter, value);
            }
        }

        public Action<object> MeasuredSetter
        {
            get
            {
                return _measuredSetter;
            }
            set
            {
                SetProperty(ref _measuredSetter, value);
            }
        }

        /// <summary>
        /// When MeasuredSetter is set, the value is forwarded and not kept here, so a later read
        /// returns what MeasuredGetter yields (or the field, if only a setter is set).
        /// PropertyChanged for Measured is raised after every write, even an unchanged value.
        /// </summary>
        public override object Measured
        {
            get => MeasuredGetter != null ? MeasuredGetter() : _measured;
            set
            {
                if (MeasuredSetter == null)
                {
                    _measured = value;
                }
                else
                {
                    MeasuredSetter(value);
                }

                RaisePropertyChanged(nameof(Measured));
            }
        }

        public Func<object> ControlledGetter
        {
            get
            {
                return _controlledGetter;
            }
            set
            {
                SetProperty(ref _controlledGetter, value);
            }
        }

        public Action<object> ControlledSetter
        {
            get
            {
                return _controlledSetter;
            }
            set
            {
                SetProperty(ref _controlledSetter, value);
            }
        }

        public override object Controlled
        {
            // Same read and write routing as Measured, for the controlled value.
            get => ControlledGetter != null ? ControlledGetter() : _controlled;
            set
            {
                if (ControlledSetter == null)
                {
                    _controlled = value;
                }
                else
                {
                    ControlledSetter(value);
                }

                RaisePropertyChanged(nameof(Controlled));
            }
        }

        public Func<object> AssignedGetter
        {
            get
            {
                return _assignedGetter;
            }
            set
            {
                SetProperty(ref _assignedGetter, value);
            }
        }

        public Action<object> AssignedSetter
        {
            get
            {
                return _assignedSetter;
            }
            set
            {
                SetProperty(ref _assignedSetter, value);
            }
        }

        /// <summary>
        /// Same routing. PropertyCollector wraps AssignedSetter so that list values are converted
        /// to the property's element type before reaching the device.
        /// </summary>
        public override object Assigned
        {
            get => AssignedGetter != null ? AssignedGetter() : _assigned;
            set
            {
                if (AssignedSetter == null)
                {
                    _assigned = value;
                }
                else
                {
                    AssignedSetter(value);
                }

                RaisePropertyChanged(nameof(Assigned));
            }
        }

        public Action<bool> WrongSetter
        {
            get
            {
                return _wrongSetter;
            }
            set
            {
                SetProperty(ref _wrongSetter, value);
            }
        }

        public Func<bool> WrongGetter
        {
            get
            {
                return _wrongGetter;
            }
            set
            {
                SetProperty(ref _wrongGetter, value);
            }
        }

        public override bool Wrong
        {
            // Same routing for the warning flag. WrongGetter returns bool directly, so no unboxing
            // happens here.
            get => WrongGetter != null ? WrongGetter() : _wrong;
            set
            {
                if (WrongSetter == null)
                {
                    _wrong = value;
                }
                else
                {
                    WrongSetter(value);
                }

                RaisePropertyChanged(nameof(Wrong));
            }
        }

        /// <summary>
        /// Same routing. Unlike the other four values, its delegate properties below report changes
        /// under the names held in AllowableSetterPropertyName and AllowableGetterPropertyName.
        /// </summary>
        public override object AllowableValue
        {
            get => AllowableGetter != null ? AllowableGetter() : _allowable;
            set
            {
                if (AllowableSetter == null)
                {
                    _allowable = value;
                }
                else
                {
                    AllowableSetter(value);
                }

                RaisePropertyChanged(nameof(AllowableValue));
            }
        }

        public Action<object> AllowableSetter
        {
            get => _allowableSetter;
            set
            {
                SetProperty(ref _allowableSetter, value, AllowableSetterPropertyName);
            }
        }

        public Func<object> AllowableGetter
        {
            get => _allowableGetter;
            set
            {
                SetProperty(ref _allowableGetter, value, AllowableGetterPropertyName);
            }
        }

        /// <summary>
        /// PropertyCollector calls this once per marker attribute. A device property marked for
        /// several values keeps only the last mapping, so only one wrapper property is announced
        /// for it.
        /// </summary>
        public void SetPropertyMap(string wrappedPropertyName, string nativePropertyName)
        {
            _propertyMap[wrappedPropertyName] = nativePropertyName;
        }

        /// <summary>
        /// Called from the device's PropertyChanged handler with the device property name. For
        /// example, a device property Pressure mapped to Measured raises
        /// PropertyChanged("Measured"); names with no map entry are ignored.
        /// </summary>
        public void NotifyWrappedPropertyChanged(string propertyName)
        {
            if (!_propertyMap.TryGetValue(propertyName, out string property))
            {
                return;
            }

            RaisePropertyChanged(property);
        }


        /// <summary>
        /// Set at construction from the object whose properties were collected; changes are
        /// reported under OwnerDevicePropertyName.
        /// </summary>
        internal IDevice OwnerDevice
        {
            get => _ownerDevice;
            set
            {
                SetProperty(ref _ownerDevice, value, OwnerDevicePropertyName);
            }
        }
    }
}
