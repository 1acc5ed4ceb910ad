using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Stored reference to a parameter of an instrument of the active profile, with the names it
    /// had when chosen.
    /// </summary>
    [Serializable]
    public class ParamId : NotifyPropertyChanged
    {
        private string _instrumentId;
        private string _deviceId;
        private int _deviceNumber;
        private string _parameterId;
        private string _deviceName;
        private string _paramName;
        private bool _isParamIdManual;

        public string InstrumentId
        {
            get => _instrumentId;
            set => SetProperty(ref _instrumentId, value);
        }

        public string DeviceId
        {
            get => _deviceId;
            set => SetProperty(ref _deviceId, value);
        }

        public int DeviceNumber
        {
            get => _deviceNumber;
            set => SetProperty(ref _deviceNumber, value);
        }

        public string ParameterId
        {
            get => _parameterId;
            set => SetProperty(ref _parameterId, value);
        }

        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }

        public string ParamName
        {
            get => _paramName;
            set => SetProperty(ref _paramName, value);
        }

        /// <summary>
        /// True when the ids were typed in rather than picked from the parameter list.
        /// </summary>
        public bool IsParamIdManual
        {
            get => _isParamIdManual;
            set => SetProperty(ref _isParamIdManual, value);
        }

        /// <summary>
        /// The parameter this reference points at now, found through ParamFinder; null when none.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Param Param => ParamFinder.Find(this);

        /// <summary>
        /// Value type of the referenced parameter, as its description gives it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Type Type => Param?.Info?.Type;

        /// <summary>
        /// Key of the parameter inside its instrument's Params.
        /// </summary>
        public Id ToId() => new Id(DeviceId, DeviceNumber, ParameterId);

        public override string ToString() => $"{InstrumentId}.{DeviceId}{DeviceNumber}.{ParameterId}";
    }
}
