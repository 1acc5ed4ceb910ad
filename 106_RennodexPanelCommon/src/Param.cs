using System;
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// One parameter of an instrument: its address, its description and its values as the
    /// device measures, keeps to and is assigned. Every change raises PropertyChanged.
    /// </summary>
    [Serializable]
    public class Param : NotifyPropertyChanged, IIdentifiable<Id>
    {
        private ParamInfo _info;
        private object _measured;
        private object _controlled;
        private object _assigned;
        private object _allowableValue;
        private bool _wrong;
        private int? _deviceNumberEx;
        private string _comment;
        private int _counter;
        private bool _isReal;

        [NonSerialized]
        private IInstrument _owner;

        [NonSerialized]
        private object _tag;

        public Param(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner)
        {
            Id = new Id(deviceId, deviceNumber, paramId);
            _info = info;
            _owner = owner;
        }

        public Param(string deviceId, int deviceNumber, string paramId, ParamInfo info)
            : this(deviceId, deviceNumber, paramId, info, null)
        {
        }

        /// <summary>
        /// Takes the description of this device and parameter from the list; when the list has
        /// none, a placeholder (IsDummy) made from the ids.
        /// </summary>
        public Param(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner)
            : this(deviceId, deviceNumber, paramId, infos?[deviceId, paramId]
                   ?? new ParamInfo(deviceId, paramId, new DeviceInfo(deviceId, DeviceCategory.Undefined, string.Empty)) { IsDummy = true }, owner)
        {
        }

        public Param(string deviceId, int deviceNumber, string paramId, ParamInfos infos)
            : this(deviceId, deviceNumber, paramId, infos, null)
        {
        }

        /// <summary>
        /// A param at the same address with the same description, owner and values.
        /// </summary>
        public Param(Param source)
            : this(source.Id.DeviceId, source.Id.DeviceNumber, source.Id.ParamId, source.Info, source.Owner)
        {
            _measured = source.Measured;
            _controlled = source.Controlled;
            _assigned = source.Assigned;
            _allowableValue = source.AllowableValue;
            _wrong = source.Wrong;
            _comment = source.Comment;
            _tag = source.Tag;
        }

        public Id Id { get; }

        public ParamInfo Info
        {
            get => _info;
            set => SetProperty(ref _info, value);
        }

        [XmlIgnore]
        public IInstrument Owner
        {
            get => _owner;
            set => _owner = value;
        }

        public virtual object Measured
        {
            get => _measured;
            set => SetProperty(ref _measured, value);
        }

        public virtual object Controlled
        {
            get => _controlled;
            set => SetProperty(ref _controlled, value);
        }

        public virtual object Assigned
        {
            get => _assigned;
            set => SetProperty(ref _assigned, value);
        }

        public virtual object AllowableValue
        {
            get => _allowableValue;
            set => SetProperty(ref _allowableValue, value);
        }

        public virtual bool Wrong
        {
            get => _wrong;
            set => SetProperty(ref _wrong, value);
        }

        /// <summary>
        /// Device number shown instead of Id.DeviceNumber when set.
        /// </summary>
        public int? DeviceNumberEx
        {
            get => _deviceNumberEx;
            set => SetProperty(ref _deviceNumberEx, value);
        }

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        public virtual int Counter
        {
            get => _counter;
            set => SetProperty(ref _counter, value);
        }

        /// <summary>
        /// True when the value comes from the device rather than from the panel.
        /// </summary>
        public bool IsReal
        {
            get => _isReal;
            set => SetProperty(ref _isReal, value);
        }

        /// <summary>
        /// True for a param made from a reference description rather than its own.
        /// </summary>
        public bool IsRefParam { get; set; }

        /// <summary>
        /// True for a reference param kept only as a placeholder.
        /// </summary>
        public bool IsRefParamDummy { get; set; }

        [XmlIgnore]
        public object Tag
        {
            get => _tag;
            set => _tag = value;
        }

        /// <summary>
        /// Tells listeners that the named properties changed, for values kept outside this object.
        /// </summary>
        public void NotifyParamPropertyChanged(params string[] properties)
        {
            RaisePropertyChanged(properties);
        }

        public override string ToString() => Id.ToString();
    }
}
