/*
 * Exposes the shared alarm state of one channel as a read-only ModBus block of three 32-bit bit
 * masks, taken from the GlobalErrorsBuses singleton. The object subscribes to that singleton when
 * it is built and unsubscribes in Dispose, so each instance must be disposed to drop its handler.
 * The three masks are not stored here. Each read looks the bus up again by Channel and falls back
 * to 0 when none is found. Bus updates and a new Channel only raise change notifications for the
 * masks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.GlobalError.Storage;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class GlobalErrorParam : ModBusParam
    {
        public const string ChannelPropertyName = nameof(Channel);
        private int _channel;

        public const string PanelPropertyName = nameof(Panel);
        public const string AnalyticPropertyName = nameof(Analytic);
        public const string AnalogTransmitterPropertyName = nameof(AnalogTransmitter);

        public GlobalErrorParam()
        {
            GlobalErrorsBuses.Instance.ItemChanged += BusChanged;
        }

        /// <summary>
        /// Buses of other channels are ignored. A match re-notifies all three masks, because their
        /// getters read the bus live.
        /// </summary>
        private void BusChanged(GlobalErrorsBus bus)
        {
            if (bus.Channel != Channel)
            {
                return;
            }
            RaisePropertyChanged(PanelPropertyName, AnalyticPropertyName, AnalogTransmitterPropertyName);
        }

        private GlobalErrorsBus Bus => GlobalErrorsBuses.Instance.Get(Channel);

        /// <summary>
        /// Three 32-bit masks at two 16-bit registers each give 6 registers.
        /// </summary>
        public override ushort Length => 6;

        public override string Description => "1-2 Панель управления; 3-4 Аналитик; 5-6 Analog transmitter";

        public override string ParamTypeStr => "Bit Mask";

        public override string[] GetFieldNames()
        {
            return new[] { PanelPropertyName, AnalyticPropertyName, AnalogTransmitterPropertyName };
        }

        public override string Name
        {
            get => ToString();
            set { } // ignore
        }

        public override string ToString()
        {
            return "Сигнал общей аварии";
        }

        /// <summary>
        /// Each mask is written as a 32-bit value. The setter lambdas do nothing, so incoming
        /// writes leave the bus unchanged, and 0 is returned.
        /// </summary>
        public override byte Serialize(StreamWrapper wrapper)
        {
            wrapper.AsUInt32(() => Panel, _ => { });
            wrapper.AsUInt32(() => Analytic, _ => { });
            wrapper.AsUInt32(() => AnalogTransmitter, _ => { });
            return 0;
        }

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new GlobalErrorParamProxy());
            proxy.Panel = Panel;
            proxy.Analytic = Analytic;
            proxy.AnalogTransmitter = AnalogTransmitter;
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        public override void Dispose()
        {
            base.Dispose();
            GlobalErrorsBuses.Instance.ItemChanged -= BusChanged;
        }

        public int Channel
        {
            get => _channel;
            // Changing the channel switches which bus backs the masks, so the three mask names are
            // notified along with Channel.
            set => SetProperty(ref _channel, value, ChannelPropertyName, PanelPropertyName, AnalyticPropertyName, AnalogTransmitterPropertyName);
        }

        [JsonIgnore]
        public uint Panel => Bus?.Panel ?? 0;

        [JsonIgnore]
        public uint Analytic => Bus?.Analytic ?? 0;

        [JsonIgnore]
        public uint AnalogTransmitter => Bus?.AnalogTransmitter ?? 0;
    }
}
