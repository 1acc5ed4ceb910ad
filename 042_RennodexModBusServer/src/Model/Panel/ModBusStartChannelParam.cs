/*
 * Publishes one analysis start channel, chosen by Number, as a register block holding the number
 * and the channel's time in minutes. The StartChannel object is found lazily in the active
 * aggregator's engine and cached. While it is cached, its change events are relayed as change
 * notifications of this object. Changing Number drops the cached channel so that the next read
 * resolves the new one. Stage, Time and AnalysisTime read through the cached channel and fall back
 * to defaults when none is found.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class ModBusStartChannelParam : ModBusParam
    {
        public const string StartChannelPropertyName = nameof(StartChannel);
        private StartChannel _startChannel;
        public const string NumberPropertyName = nameof(Number);
        private int _number;
        public const string StagePropertyName = nameof(Stage);
        public const string TimePropertyName = nameof(Time);
        public const string AnalysisTimePropertyName = nameof(AnalysisTime);
        [JsonIgnore] public StartChannel StartChannel
        {
            get
            {
                // If the manager, aggregator or engine is missing, the chain yields null. Nothing
                // is cached, and the lookup is retried on the next read.
                if (_startChannel == null)
                {
                    var startChannel = AggregatorManager.Instance?.ActiveAggregator?.Engine?.StartChannels[Number];
                    if (startChannel != null)
                    {
                        StartChannel = startChannel;
                    }
                }
                return _startChannel;
            }
            set
            {
                // Reassigning the same object returns early, so its handler is not added a second
                // time.
                if (_startChannel == value)
                {
                    return;
                }
                // The old channel is unhooked before the swap, so only the current channel's
                // events reach this object.
                if (_startChannel != null)
                {
                    _startChannel.PropertyChanged -= StartChannelPropertyChanged;
                }
                SetProperty(ref _startChannel, value, StartChannelPropertyName);
                if (_startChannel != null)
                {
                    _startChannel.PropertyChanged += StartChannelPropertyChanged;
                }
                RaisePropertyChanged();
            }
        }

        private void StartChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged();
        }

        public override ushort Length => 9;

        public override string Description => "Канал старта анализа";

        public override string Name
        {
            get => ToString();
            set { } // ignore
        }

        public override string ToString()
        {
            return "Канал старта";
        }

        public override string ParamTypeStr { get; }

        public override string[] GetFieldNames()
        {
            return new[]
            {
                StagePropertyName,
                "Time, min"
            };
        }

        public int Number
        {
            get => _number;
            set
            {
                SetProperty(ref _number, value, NumberPropertyName);
                // Setting null unhooks the old channel, and the next StartChannel read looks up
                // the new index.
                StartChannel = null;
                RaisePropertyChanged();
            }
        }

        public override byte Serialize(StreamWrapper wrapper)
        {
            // Number goes out as a 16-bit value, then Time in minutes as a double, 0 when no
            // channel is found. Written values are discarded.
            wrapper.AsUInt16(() => (ushort) Number, obj => { });
            wrapper.AsDouble(() => StartChannel?.Time.TotalMinutes ?? 0, d => { }, false);
            return 0;
        }

        public override ModBusParamProxy ToProxy()
        {
            return FillProxy(new ModBusStartChannelParamProxy());
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this);
        }

        /// <summary>
        /// The empty setters ignore assigned values; these properties only mirror the start
        /// channel.
        /// </summary>
        public InstrumentStage Stage
        {
            get => StartChannel?.Stage ?? default(InstrumentStage);
            set { }
        }

        public double Time
        {
            get => StartChannel?.Time.TotalMinutes ?? 0;
            set { }
        }

        public double AnalysisTime
        {
            get => StartChannel?.AnalysisTime ?? 0d;
            set { }
        }
    }
}
