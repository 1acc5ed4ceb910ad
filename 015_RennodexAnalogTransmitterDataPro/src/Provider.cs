/*
 * Base class for every data provider: it exposes the current reading, a JSON settings string and
 * two change events. The polymorphic JSON attributes tag each serialized provider with its class
 * name. A new provider type must be added to that list, or it cannot be written and read back as
 * JSON through this base type.
 */
using System;
using System.Text.Json.Serialization;
using Rennodex.AnalogTransmitter.DataProvider.Helpers;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report;

namespace Rennodex.AnalogTransmitter.DataProvider
{
    [Serializable]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(ComponentProvider), nameof(ComponentProvider))]
    [JsonDerivedType(typeof(ChromatogramPropertyProvider), nameof(ChromatogramPropertyProvider))]
    [JsonDerivedType(typeof(GlobalErrorDataProvider), nameof(GlobalErrorDataProvider))]
    [JsonDerivedType(typeof(ReportProvider), nameof(ReportProvider))]
    [JsonDerivedType(typeof(PanelParamProvider), nameof(PanelParamProvider))]
    public abstract class Provider : NotifyPropertyChanged, ITransmitterDataProvider
    {
        public event EventHandler DataChanged;
        public event EventHandler SettingsChanged;

        protected void RaiseDataChanged()
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the invocation.
            var handler = DataChanged;
            if (handler !=null) handler(this, EventArgs.Empty);

        }

        protected void RaiseSettingsChanged()
        {
            EventHandler handler = SettingsChanged;
            if (handler !=null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Implementations parse and apply this string in the setter, as ReportProvider does.
        /// </summary>
        public abstract string Settings { get; set; }

        public abstract double GetDataItem();
        public abstract void Initialize();
    }
}
