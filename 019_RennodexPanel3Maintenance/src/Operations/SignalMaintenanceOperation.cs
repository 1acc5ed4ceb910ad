/*
 * An operation tied to a device parameter that always reports itself signaled; reset runs a
 * caller-supplied action and does nothing when none is set. Only ParamId is stored among its own
 * properties.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Maintenance.Operations
{
    [Serializable]
    public sealed class SignalMaintenanceOperation : MaintenanceOperation
    {
        private Param? _param;
        private string? _paramId;

        public override bool IsSignaled => true;

        public override void Reset() =>  ResetAction?.Invoke();

        [XmlIgnore]
        public Action? ResetAction { private get; set; }

        [XmlIgnore]
        public Param? Param
        {
            get => _param;
            set => SetProperty( ref _param, value);
        }

        public string? ParamId
        {
            get => _paramId;
            set => SetProperty(ref _paramId, value);
        }
        
        /// <summary>
        /// Joins device name and device number, so device "Oven" number 2 gives "Oven-2".
        /// </summary>
        public static string ParamToParamId(Param param) => $"{param.Info.Device.Name}-{param.Id.DeviceNumber}";
    }
}
