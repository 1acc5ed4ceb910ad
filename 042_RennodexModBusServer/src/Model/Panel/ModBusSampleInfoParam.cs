/*
 * Serves one field of the current analysis sample passport, chosen by ParamType, as a read-only
 * register block for the channel given by StartChannel. Each instance subscribes to the static
 * SampleInfoCache event when built and keeps the last sample info announced for its own channel;
 * Dispose removes the handler. Until such an event arrives, Value is an empty string, or 0 for the
 * date. Serialize writes the value as a string or a double and discards whatever a client writes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model.Proxy;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.ModBusServer.Model.Panel
{
    public class ModBusSampleInfoParam : ModBusParam
    {
        #region Private Members

        private const int StringParamLength = 30;

        private SampleInfoParamType _paramType;
        private int _startChannel;
        private IAnalysisSampleInfo _sampleInfo;

        /// <summary>
        /// These are instance fields, not constants, holding the property names passed to change
        /// notifications.
        /// </summary>
        public string ParamTypePropertyName = nameof(ParamType);
        public string StartChannelPropertyName = nameof(StartChannel);
        #endregion

        #region Constructors

        public ModBusSampleInfoParam()
        {
            SampleInfoCache.SampleInfoChanged += SampleInfoChanged;
        }

        /// <summary>
        /// Events for other channels are ignored. A matching one replaces the cached sample info
        /// and re-notifies Value.
        /// </summary>
        private void SampleInfoChanged(IAnalysisSampleInfo sampleInfo, int startChannel)
        {
            if (StartChannel != startChannel)
            {
                return;
            }
            _sampleInfo = sampleInfo;
            RaisePropertyChanged(nameof(Value));
        }


        #endregion

        #region ModBusParam

        public override ushort Length
        {
            get
            {
                // String fields reserve StringParamLength registers; the date is a double taking 4
                // registers.
                switch (ParamType)
                {
                    case SampleInfoParamType.SamplingPlace:
                    case SampleInfoParamType.SampleName:
                        return StringParamLength;
                    case SampleInfoParamType.SamplingDate:
                        return 4;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string Description
        {
            get
            {
                // The enum value is turned into text by its TypeDescriptor converter, and the
                // channel is shown 1-based: StartChannel 0 reads "... Start-1".
                var paramTypeStr = TypeDescriptor.GetConverter(ParamType).ConvertToString(ParamType);
                return $"{paramTypeStr} Start-{StartChannel + 1}";
            }
        }

        public override string ParamTypeStr
        {
            get
            {
                switch (ParamType)
                {
                    case SampleInfoParamType.SamplingPlace:
                    case SampleInfoParamType.SampleName: return "String";
                    case SampleInfoParamType.SamplingDate: return "Double";
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override byte Serialize(StreamWrapper wrapper)
        {
            try
            {
                // An unknown ParamType throws here and is logged by the catch below, so nothing is
                // written and 0 is returned.
                switch (ParamType)
                {
                    case SampleInfoParamType.SamplingPlace:
                    case SampleInfoParamType.SampleName:
                        wrapper.AsString(() => Value as string ?? string.Empty, _ => { }, StringParamLength);
                        break;
                    case SampleInfoParamType.SamplingDate:
                        wrapper.AsDouble(() => Convert.ToDouble(Value), _ => { }, false);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception)
            {
                Converter.Logger.EventsLogger.Error(this, exception, "{7a919414-86f4-4c06-a3cc-d8bf0cb756b1}");
            }
            return 0;
        }


        public SampleInfoParamType ParamType
        {
            get { return _paramType; }
            // Length depends on ParamType, so it is notified together with Value.
            set { SetProperty(ref _paramType, value, ParamTypePropertyName, nameof(Length), nameof(Value)); }
        }

        public int StartChannel
        {
            get { return _startChannel; }
            // A new channel does not reset the cached sample info; it only changes which later
            // events are accepted.
            set { SetProperty(ref _startChannel, value, StartChannelPropertyName, nameof(Value)); }
        }



        [XmlIgnore]
        public object Value
        {
            get
            {
                // Each read goes to the cached sample info; the default branch throws for a
                // ParamType not handled here.
                switch (ParamType)
                {
                    case SampleInfoParamType.SamplingPlace:
                        if (_sampleInfo != null) return _sampleInfo.Passport.sampling_place;
                        return string.Empty;
                    case SampleInfoParamType.SampleName:
                        if (_sampleInfo != null) return _sampleInfo.Passport.sample_name;
                        return string.Empty;
                    case SampleInfoParamType.SamplingDate:
                        if (_sampleInfo != null) return _sampleInfo.Passport.sampling_date;
                        return 0d;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string Name
        {
            get => ToString();
            set { } // ignore
        }

        public override string ToString()
        {
            return "Информация о пробе";
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing from the static event lets the cache stop referencing this instance.
            SampleInfoCache.SampleInfoChanged -= SampleInfoChanged;
        }

        public override ModBusParamProxy ToProxy()
        {
            var proxy = FillProxy(new ModBusSampleInfoParamProxy());
            proxy.Value = Value;
            return proxy;
        }

        public override ModBusParam FromProxy(ModBusParamProxy proxy)
        {
            return proxy.CopyTo(this);
        }
        #endregion
    }
}
