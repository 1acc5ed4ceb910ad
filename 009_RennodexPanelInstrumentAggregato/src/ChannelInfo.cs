/*
 * Describes one session channel by gathering the instrument parameters that belong to it and
 * reading their current values on demand. Each related Param is passed to the cache update method,
 * which files it into a slot by the type SessionChannelId reports, and picks the signal param from
 * the unclassified ones. The read-only properties convert the stored params' measured or assigned
 * values on each read, fall back to defaults when a slot is empty, and derive identifiers from the
 * signal param and the type enum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class ChannelInfo : NotifyPropertyChanged, IChannelInfo
    {
        private readonly SessionChannelId _id;
        private const double DefaultFrequency = 2;
        private Param _frequencyParam;
        private Param _freqParam;
        private Param _startTimeParam;
        private Param _startScanParam;
        private Param _endScanParam;
        private Param _countPerScanParam;
        private Param _markerParam;
        private Param _typeParam;
        private Param _channelParam;
        private Param _fixChannelsParam;
        private ChromatographDevice _device;
        private Param _signalParam;
        private string _name;
        private double _actualFrequency;
        private ChannelDataFormat _dataFormat;
        private bool _integrable;
        private static readonly string[] _gasParams = {"GCAFP", "GCBFP", "GCCFP"};

        public ChannelInfo(SessionChannelId id)
        {
            _id = id;
        }

        /// <summary>
        /// The device comes from each param's Tag, so the last param passed decides it, and it
        /// becomes null if that Tag is not a ChromatographDevice. The current signal param is
        /// passed to the classifier, so the type found can depend on which params arrived earlier.
        /// </summary>
        internal void UpdateParamsСache(Param newParam)
        {
            Device = newParam.Tag as ChromatographDevice;
            var type = SessionChannelId.GetParamType(newParam, _signalParam);

            switch (type)
            {
                case ChannelParamType.Frequency:
                case ChannelParamType.SamplingFrequency:
                    _frequencyParam = newParam;
                    break;
                case ChannelParamType.Freq:
                    _freqParam = newParam;
                    break;
                case ChannelParamType.StartTime:
                    _startTimeParam = newParam;
                    break;
                case ChannelParamType.StartScan:
                    _startScanParam = newParam;
                    break;
                case ChannelParamType.EndScan:
                    _endScanParam = newParam;
                    break;
                case ChannelParamType.CountPerScan:
                    _countPerScanParam = newParam;
                    break;
                case ChannelParamType.FixChannels:
                    _fixChannelsParam = newParam;
                    break;
                case ChannelParamType.M:
                    _markerParam = newParam;
                    break;
                case ChannelParamType.Type:
                    _typeParam = newParam;
                    break;
                case ChannelParamType.Unknown:
                    // Any integrable unclassified param sets the data format, float giving Single
                    // and any other type Double, even if it is not this channel's signal.
                    if (newParam.Info.Integrable)
                    {
                        DataFormat = newParam.Info.Type == typeof(float) ? ChannelDataFormat.Single : ChannelDataFormat.Double;
                    }

                    // Only an analog param whose channel id matches this channel becomes the
                    // signal.
                    if (newParam.Info.Category.HasFlag(ParamCategory.Analog) && SessionChannelId.GetChannelId(newParam) == _id.ChannelId)
                    {
                        SignalParam = newParam;
                        Integrable = newParam.Info.Integrable;
                    }
                    break;
                case ChannelParamType.Channel:
                    _channelParam = newParam;
                    break;
                default:
                    // Any type not handled above throws.
                    throw new ArgumentOutOfRangeException(nameof(newParam), type, null);
            }
        }

        /// <summary>
        /// Reads a frequency from an enum param whose names are numbers and whose assigned value
        /// indexes them: with names 1, 2, 5 an index of 2 gives 5. An index past the end is itself
        /// returned, so 7 gives 7. A null or non-enum param gives 2; a parse or conversion failure
        /// is logged and gives NaN.
        /// </summary>
        private double GetFrequency(Param param)
        {
            try
            {
                if (param == null)
                {
                    return DefaultFrequency;
                }

                var enuInfo = param.Info as EnumInfo;

                if (enuInfo == null)
                {
                    return DefaultFrequency;
                }

                var frequency = enuInfo.Names.Select(n => Convert.ToDouble(n, CultureInfo.InvariantCulture)).ToArray();
                var indx = Convert.ToInt32(param.Assigned);

                return indx >= frequency.Length ? indx : frequency[indx];
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{DACF5509-DF11-444E-84EE-4792EF8BFF61}");
            }

            return double.NaN;
        }

        public ChromatographDevice Device
        {
            get => _device;
            private set => SetProperty(ref _device, value);
        }

        public Param SignalParam
        {
            get => _signalParam;
            private set => SetProperty(ref _signalParam, value);
        }

        /// <summary>
        /// Computed on first read and cached; it is recomputed only while the cached value is null.
        /// </summary>
        public string Name => _name ?? (_name = ChannelNameHelper.GetChannelName(SignalParam));

        /// <summary>
        /// A numeric freq param wins, measured before assigned; otherwise the enum frequency param
        /// is used; otherwise 2.
        /// </summary>
        public double Frequency => _freqParam != null ? GetParamValue<double>(_freqParam, param => param.Measured ?? param.Assigned) : 
            (_frequencyParam != null ? GetFrequency(_frequencyParam) : DefaultFrequency);

        public double ActualFrequency
        {
            get => _actualFrequency;
            set => SetProperty(ref _actualFrequency, value);
        }


        public ChannelDataFormat DataFormat
        {
            get => _dataFormat;
            private set => SetProperty(ref _dataFormat, value);
        }

        public bool Integrable
        {
            get => _integrable;
            private set => SetProperty(ref _integrable, value);
        }

        /// <summary>
        /// Uses the measured value only, so an unmeasured start time reads 0.
        /// </summary>
        public double StartTime => GetParamValue<double>(_startTimeParam, param => param.Measured);

        public double StartScan => GetParamValue<double>(_startScanParam, param => param.Measured ?? param.Assigned);

        public double EndScan => GetParamValue<double>(_endScanParam, param => param.Measured ?? param.Assigned);

        public int CountPerScan => GetParamValue<int>(_countPerScanParam, param => param.Measured ?? param.Assigned);
        /// <summary>
        /// A channel counts as 3D whenever a count-per-scan param was seen.
        /// </summary>
        public bool Is3D => _countPerScanParam != null;
        /// <summary>
        /// -1 when no channel param was seen or the signal is not integrable.
        /// </summary>
        public int Channel => _channelParam != null && Integrable ? GetParamValue<int>(_channelParam, param => param.Assigned) : -1;
        /// <summary>
        /// Defaults to true when no marker param exists; a marker param with no measured value
        /// reads false.
        /// </summary>
        public bool Marker => _markerParam != null ? GetParamValue<bool>(_markerParam, param => param.Measured) : true;

        public FixChannel[] FixChannels
        {
            get
            {
                if (_fixChannelsParam == null)
                {
                    return Array.Empty<FixChannel>();
                }
                // Assigned values come as pairs of wavelength and width: 254, 4, 280, 8 gives
                // channels (254, 4) and (280, 8); an odd trailing value yields a channel with the
                // default width 1.
                var wavelength = _fixChannelsParam.GetValues<double>(param => param.Assigned).ToArray();
                var result = new List<FixChannel>();
                for (var i = 0; i < wavelength.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        result.Add(new FixChannel(){WaveLength = wavelength[i]});
                    }
                    else
                    {
                        result.Last().ChannelWidth = wavelength[i];
                    }
                }

                return result.ToArray();
            }
        }

        public bool IsInitialized => SignalParam != null;

        public string Adds
        {
            get
            {
                // When the param id is unique across instruments, the device number stands in for
                // the channel id.
                var id = IsSingle() ? (_signalParam.Id.DeviceNumber.ToString() ?? "") : _id.ChannelId;
                var suffix = GetSubId(1);
                // The second part of the type enum's text is appended after a tilde, except for
                // the AAD device.
                if (!string.IsNullOrEmpty(suffix) && !IsAAD())
                {
                    id += "~" + suffix;
                }
                return id;
            }
        }

        public bool IsAAD()
        {
            return _signalParam.Id.DeviceId == "AAD";
        }

        private bool IsSingle()
        {
            // With fewer than two instruments in the active aggregator the channel is single;
            // otherwise it is single only if no other instrument has a param with the same id.
            if (AggregatorManager.Instance.ActiveAggregator.Instruments.Count < 2)
            {
                return true;
            }

            if (AggregatorManager.Instance.ActiveAggregator.Instruments
                .Where(i => i.Value != _id.Param.Owner)
                .Any(i=>i.Value.Params.Any(p=>p.Id == _id.Param.Id)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the first part of the type enum's text.
        /// </summary>
        public string ShortId => SessionChannelId.GetShortId(_signalParam, GetSubId(0));

        public string ResponseUnit
        {
            get
            {
                if (_signalParam.Info.Name == null)
                {
                    return string.Empty;
                }
                // The unit is the text after the last comma and space: "Signal, mV" gives mV; a
                // name without that separator gives an empty string.
                var split = _signalParam.Info.Name.Split(new [] { ", " }, StringSplitOptions.None);
                if (split.Length >= 2)
                {
                    return split[split.Length - 1];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the type param's value, measured before assigned, as an index into the enum's extra
        /// texts and returns part i of that text split on hyphens: for the text A-B, part 0 is A
        /// and part 1 is B. A missing piece, a non-numeric value or an index out of range gives
        /// null, and exceptions are logged and give null.
        /// </summary>
        private string GetSubId(int i)
        {
            try
            {
                if (_typeParam == null)
                {
                    return null;
                }
               var measured = _typeParam.GetValue<string>(p => p.Measured)??  _typeParam.GetValue<string>(p => p.Assigned);
               if (string.IsNullOrEmpty(measured) )
               {
                   return null;
               }

               var enuInfo = _typeParam.Info as EnumInfo;
               if (enuInfo == null)
               {
                   return null;
               }

               if (!int.TryParse(measured, out var value))
               {
                   return null;
               }

               if (enuInfo.Adds.Count <= value)
               {
                   return null;
               }
               var adds = enuInfo.Adds[value];
               if (string.IsNullOrEmpty(adds))
               {
                   return null;
               }

               var split = adds.Split("-").ToArray();
               if (i >= split.Length)
               {
                   return null;
               }

               return split[i];
           }

            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{CFCFE3D3-33CF-45CB-8C1E-ACDACA2B9C88}");
            } 

            return null;
        }

        /// <summary>
        /// A missing param or a null value gives default(T); otherwise Convert.ChangeType converts
        /// it and throws if the value cannot become T.
        /// </summary>
        private static T GetParamValue<T>(Param param, Func<Param, object> getter)
        {
            if (param == null)
            {
                return default;
            }

            var value = getter.Invoke(param);

            return value != null ? (T) Convert.ChangeType(value, typeof(T)) : default;
        }

    }
}
