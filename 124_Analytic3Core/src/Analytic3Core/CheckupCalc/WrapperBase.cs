/*
 * Wraps a chromatogram channel so its measured and checkup values can be read and set as
 * properties with change notification. Some properties forward directly to the channel's sample
 * calculation. Others go through GetValue/Setvalue, which pass the calling accessor and the
 * channel's Extras to ExtraValue, and Setvalue then raises PropertyChanged. Clear resets
 * properties by attribute type, and ChannelWrapper extends the reset to its cached peak wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Rennodex.Chromatogram.Model;
using Analytic3Core.CheckupCalc.Helpers;

namespace Analytic3Core.CheckupCalc
{
    [Serializable]
    public abstract class WrapperBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Resets only public properties carrying the requested attribute type, and only when the
        /// boxed default's exact runtime type equals the property type. NoiseClearable(0d) on a
        /// double is written, but an int 0 on a double would be skipped, not converted. A null
        /// default is never written.
        /// </summary>
        public virtual void Clear(Type clearableAttributeType)
        {
            ClearableAttribute attribute;
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                attribute = info.GetCustomAttributes(clearableAttributeType, true).FirstOrDefault() as ClearableAttribute;
                if (attribute != null && attribute.DefaultValue != null && attribute.DefaultValue.GetType() == info.PropertyType)
                {
                    info.SetValue(this, attribute.DefaultValue, null);
                }
            }
        }

        /// <summary>
        /// Writes every public read-write property's current value back through its own setter.
        /// Setvalue-backed properties therefore pass their value, or the getter's fallback, to
        /// ExtraValue.Setvalue and raise PropertyChanged.
        /// </summary>
        public void Init()
        {
            foreach (var prop in GetType().GetProperties().Where(prop => prop.CanRead && prop.CanWrite))
            {
                prop.SetValue(this, prop.GetValue(this, null), null);
            }
        }

        /// <summary>
        /// Excluded from serialization, so subscribers are not serialized with the wrapper; after
        /// deserialization the field stays null until handlers subscribe again.
        /// </summary>
        [field: NonSerialized]
        private PropertyChangedEventHandler _PropertyChanged;

        public static T GetValue<T>(MethodBase method, Extras extras, T defaultValue, bool usePrefix = true)
        {
            return ExtraValue.GetValue(method, extras, defaultValue, usePrefix);
        }

        /// <summary>
        /// Must be called from a property setter: dropping four characters turns
        /// "set_DetectingLimit" into "DetectingLimit" for the notification. A method name shorter
        /// than four characters makes Substring throw.
        /// </summary>
        public void Setvalue<T>(MethodBase method, Extras extras, T value, string description, bool usePrefix = true, string group = "")
        {
            ExtraValue.Setvalue(method, extras, value, description, usePrefix, group);
            OnPropertyChanged(method.Name.Substring(4));
        }

        /// <summary>
        /// Uses default(T) as the fallback, e.g. 0.0 for double, false for bool, null for string.
        /// </summary>
        public static T GetValue<T>(MethodBase method, Extras extras, bool usePrefix = true)
        {
            return GetValue(method, extras, default(T), usePrefix);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free add: it combines against a snapshot and swaps only if the field still
            // holds that snapshot. If another thread changed it meanwhile, CompareExchange returns
            // the newer value and the loop retries, so no concurrent subscription is lost.
            add
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler propertyChanged = _PropertyChanged;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref _PropertyChanged, value2, handler2);
                } while (propertyChanged != handler2);
            }
            // Same retry loop with Delegate.Remove; removing a handler that is not subscribed
            // leaves the list as it was.
            remove
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler propertyChanged = _PropertyChanged;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange(ref _PropertyChanged, value2, handler2);
                } while (propertyChanged != handler2);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading into a local first keeps a concurrent removal of the last handler from
            // causing a null invocation after the check.
            var handler = _PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [Serializable]
    public class ChannelWrapperBase : WrapperBase
    {
        private readonly Channel _channel;

        /// <summary>
        /// Leaves Chromatogram null; ChannelWrapper wraps its noise channel with this constructor.
        /// </summary>
        public ChannelWrapperBase(Channel channel)
        {
            _channel = channel;
        }

        public Channel Channel
        {
            get { return _channel; }
        }
        
        public ChannelWrapperBase(Channel channel, ChromatogramWrapper chromatogram)
        {
            _channel = channel;
            this.Chromatogram = chromatogram;
        }
        
        public ChromatogramWrapper Chromatogram { get; set; }

        /// <summary>
        /// Clear(typeof(NoiseClearableAttribute)) sets the noise, gauge and drift values to NaN,
        /// the three flags to false and the interval bounds to 0. Where a property forwards to the
        /// channel's calculation, the reset writes through to it.
        /// </summary>
        [NoiseClearable(double.NaN)]
        public double NoiseInVolts
        {
            get { return Channel.Samples.Calculation.NoiseVoltage; }
            set { Channel.Samples.Calculation.NoiseVoltage = value; }
        }

        [NoiseClearable(double.NaN)]
        public double NoiseInAmpers
        {
            get { return Channel.Samples.Calculation.NoiseAmperage; }
            set { Channel.Samples.Calculation.NoiseAmperage = value; }
        }

        [NoiseClearable(double.NaN)]
        public double GaugeInVolts
        {
            // GetCurrentMethod yields this accessor, which is passed on with the channel's Extras;
            // NaN is the fallback.
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, double.NaN); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Фон в Вольтах"); }
        }

        [NoiseClearable(double.NaN)]
        public double GaugeInAmpers
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, double.NaN); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Фон в Амперах"); }
        }

        [NoiseClearable(double.NaN)]
        public double DriftInVolts
        {
            get { return Channel.Samples.Calculation.DriftVoltage; }
            set { Channel.Samples.Calculation.DriftVoltage = value; }
        }

        [NoiseClearable(double.NaN)]
        public double DriftInAmpers
        {
            get { return Channel.Samples.Calculation.DriftAmperage; }
            set { Channel.Samples.Calculation.DriftAmperage = value; }
        }

        [NoiseClearable(false)]
        public bool IsNoiseNormal
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, false); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Шум в норме?"); }
        }

        [NoiseClearable(false)]
        public bool IsGaugeNormal
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, false); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Фон в Норме?"); }
        }

        [NoiseClearable(false)]
        public bool IsDriftNormal
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, false); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Дрейф в норме?"); }
        }

        [CheckupClearable(double.NaN)]
        public double DetectingLimit
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, double.NaN); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Предел детектирования"); }
        }
        [CheckupClearable(double.NaN)]
        public double CheckupAverageDetectingLimit
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, double.NaN); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "Средний предел детектирования"); }
        }

        [NoiseClearable(0d)]
        public double BeginNoiseInterval
        {
            get { return Channel.Samples.Calculation.StartTime; }
            set { Channel.Samples.Calculation.StartTime = value; }
        }

        [NoiseClearable(0d)]
        public double EndNoiseInterval
        {
            get { return Channel.Samples.Calculation.EndTime; }
            set { Channel.Samples.Calculation.EndTime = value; }
        }

        /// <summary>
        /// Passes usePrefix false, an empty description and group "Checkup", and has no clearable
        /// attribute, so Clear never resets it.
        /// </summary>
        public string SerialNumber
        {
            get { return GetValue(MethodInfo.GetCurrentMethod(), _channel.Extras, "", false); }
            set { Setvalue(MethodInfo.GetCurrentMethod(), _channel.Extras, value, "", false, "Checkup"); }
        }
        public string Name
        {
            get { return _channel.Name; }
        }
        public double StartTime
        {
            get { return _channel.Samples.StartTime; }
        }
        public double EndTime
        {
            get { return _channel.Samples.EndTime; }
        }
        public int TimeToIndex(double time, bool ingnoreStartTime = false)
        {
            return _channel.Samples.TimeToIndex(time, ingnoreStartTime);
        }

        public double IndexToTime(int index)
        {
            return _channel.Samples.IndexToTime(index, false);
        }

        public double Frequency
        {
            get
            {
                return _channel.Samples.Frequency;
            }
        }

        private IList<double> _data;
        public IList<double> Data
        {
            get
            {
                // Copied once on first read, keeping samples up to the first NaN: [1.0, 2.0, NaN,
                // 3.0] gives [1.0, 2.0]. Later sample changes do not reach the cached list.
                return _data ?? (_data = new List<double>(_channel.Samples.Data.TakeWhile(d => !double.IsNaN(d))));
            }
        }

        public bool IsIntegrable
        {
            get { return _channel.IsIntegrable; }
        }
    }

    public class ChannelWrapper : ChannelWrapperBase
    {
        private readonly ChannelWrapperBase _noiseChannel;

        public ChannelWrapper(Channel channel)
            : base(channel)
        {
        }

        public ChannelWrapper(Channel channel, Channel noiseChannel, ChromatogramWrapper chromatogram)
            : base(channel, chromatogram)
        {
            // A null noise channel gives a null NoiseChannel; otherwise the wrapper's Chromatogram
            // is null.
            _noiseChannel = noiseChannel == null ? null : new ChannelWrapperBase(noiseChannel);
        }

        public ChannelWrapperBase NoiseChannel
        {
            get { return _noiseChannel; }
        }

        private List<PeakWrapper> _peaks;
        public List<PeakWrapper> Peaks
        {
            get
            {
                // Built once on first read from the permanent peaks with a non-empty name, each
                // linked to this wrapper and its Chromatogram. Peaks added to the channel later
                // are not picked up.
                return _peaks ?? (_peaks = Channel.Peaks.Where(
                                                        peak => peak.IsPermanent && !string.IsNullOrEmpty(peak.Name))
                                                        .Select(peak => new PeakWrapper(peak, this, null, Chromatogram)).ToList());
            }
        }

        /// <summary>
        /// Resets this channel's tagged properties, then each peak wrapper's. Reading Peaks here
        /// builds the peak cache if needed.
        /// </summary>
        public override void Clear(Type clearableAttributeType)
        {
            base.Clear(clearableAttributeType);
            foreach (var peakWrapper in Peaks)
            {
                peakWrapper.Clear(clearableAttributeType);
            }
        }
    }
}
