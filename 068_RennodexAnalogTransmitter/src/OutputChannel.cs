/*
 * Holds the state of one analog output channel and mirrors it onto an E1241 module: an incoming
 * signal is scaled into a raw value from 0 to 4095, and range, enabled state and raw value are
 * written to the module whenever they change and it is connected. When the module raises
 * Connected, the stored range, enabled state and value are pushed back to it; Refresh goes the
 * other way and pulls them from the module. SetLastValue is the entry point for new readings, and
 * it also writes signal and alarm entries to the channel log.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.Logs;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter
{
    [Serializable]
    public class OutputChannel : ChannelBase
    {
        public const ushort MaxValue = 4095;

        private ushort _value;
        /// <summary>
        /// Starting at 0.001 with ScaleMin at 0 keeps the scale span nonzero until one is set.
        /// </summary>
        private double _scaleMax = 0.001;

        private bool _isScaleEnabled;
        private ushort _safeValue;
        private ushort _powerOnValue;
        private bool _isChannelActive;

        private E1241 _e1241;
        private double _signalValue;
        private double _scaleMin;

        private AnalogDevice _analogDevice;
        private ChannelRange _channelRange;
        private bool _isEnabled;

        public bool IsChannelActive
        {
            get { return _isChannelActive; }
            set
            {
                SetProperty(ref _isChannelActive, value);
                // Setting the flag also drives IsEnabled, which switches the channel on the
                // module.
                IsEnabled = value;
            }
        }

        public double ScaleMax
        {
            get { return _scaleMax; }
            set
            {
                SetProperty(ref _scaleMax, value);
                SignalValue = SignalValue; // пересчет с использованием новой шкалы
            }
        }

        public double ScaleMin
        {
            get { return _scaleMin; }
            set
            {
                SetProperty(ref _scaleMin, value);
                RaisePropertyChanged("OutputValue");
                SignalValue = SignalValue; // пересчет с использованием новой шкалы
            }
        }

        [XmlIgnore]
        public ushort Value
        {
            get { return _value; }
            set
            {
                // Out-of-range input is clamped, not rejected, and the write to the module happens
                // even when the value did not change.
                var newValue = MathHelper.ToRange<ushort>(value, 0, MaxValue);
                if (SetProperty(ref _value, newValue))
                    RaisePropertyChanged(nameof(OutputValue));
                WriteValue();
            }
        }

        private void WriteValue()
        {
            if (E1241 == null || !E1241.IsConnected) return;

            E1241.SetValue(Number, _value);
        }

        [XmlIgnore]
        public double SignalValue
        {
            get { return _signalValue; }
            set
            {
                // kf maps the scale span onto raw counts; with ScaleMin 0 and ScaleMax 100, a
                // signal of 50 gives 50 × 40.95 = 2047.5, truncated to 2047. A zero span gives kf
                // 0, so every signal maps to 0, and results outside 0 to 4095 are clamped.
                var kf = Math.Abs(ScaleMax - ScaleMin) < double.Epsilon ? 0d : MaxValue / (ScaleMax - ScaleMin);

                var newValue = Convert.ToUInt16(Math.Truncate(MathHelper.ToRange<double>((value - ScaleMin) * kf, 0d, MaxValue)));
                Value = newValue;
                // The unclamped signal is stored, so SetLastValue can still see readings outside
                // the scale.
                SetProperty(ref _signalValue, value);
            }
        }

        [XmlIgnore]
        public double OutputValue
        {
            get
            {
                // Converts the raw value to units of the selected range; at Value 4095 the results
                // are 10 for V0_10 and 20 for both current ranges. Any other range throws.
                switch (ChannelRange)
                {
                    case ChannelRange.V0_10:
                        return 0.002442002442002442 * Value;
                    case ChannelRange.mA4_20:
                        return 0.003907203907203907 * Value + 4; //value = 0 -> 4mA; max + 1 -> 20
                    case ChannelRange.mA0_20:
                        return 0.004884004884004884 * Value; //value = 0 -> 0mA; max + 1 -> 20
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        [XmlIgnore]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (!SetProperty(ref _isEnabled, value))
                    return;

                if (E1241 == null || !E1241.IsConnected) return;
                E1241.SetChannelIsActive(Number, value);
                // Enabling rewrites the current value so the output matches it once switched on.
                if (value)
                    WriteValue();
            }
        }

        [XmlIgnore]
        public ChannelRange ChannelRange
        {
            get { return _channelRange; }
            set
            {
                if (!SetProperty(ref _channelRange, value))
                    return;

                RaisePropertyChanged("OutputValue");
                if (E1241 == null || !E1241.IsConnected) return;
                // After a range change the raw value is rewritten so the module applies it under
                // the new range.
                E1241.SetChannelRange(Number, (int)value);
                WriteValue();
            }
        }

        public bool IsScaleEnabled
        {
            get { return _isScaleEnabled; }
            set { SetProperty(ref _isScaleEnabled, value); }
        }

        public ushort SafeValue
        {
            get { return _safeValue; }
            set { SetProperty(ref _safeValue, value); }
        }

        public ushort PowerOnValue
        {
            get { return _powerOnValue; }
            set { SetProperty(ref _powerOnValue, value); }
        }

        [XmlIgnore]
        [Browsable(false)]
        public E1241 E1241
        {
            get { return _e1241; }
            set
            {
                // Moving the handler from the old module to the new one keeps only the current
                // module's Connected event driving Restore.
                if (_e1241 != null)
                    ((IConnection)_e1241).Connected -= OnConnected;
                SetProperty(ref _e1241, value);
                if (value != null)
                    ((IConnection)value).Connected += OnConnected;
            }
        }

        private void OnConnected(object sender, EventArgs e)
        {
            Restore();
            // An empty property name tells listeners that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        private void Restore()
        {
            if (E1241 == null || !E1241.IsConnected) return;

            E1241.SetChannelRange(Number, (int)_channelRange);
            E1241.SetChannelIsActive(Number, _isEnabled);
            WriteValue();
        }

        [XmlIgnore]
        [Browsable(false)]
        public AnalogDevice AnalogDevice { get { return _analogDevice; } set { _analogDevice = value; } }

        public void Refresh()
        {
            try
            {
                if (E1241 == null || !E1241.IsConnected) return;
                if (!E1241.TryGetChannelRange(Number, out int range)) return;
                if (!E1241.TryGetChannelIsActive(Number, out bool isActive)) return;
                if (!E1241.TryGetValue(Number, out ushort value)) return;
                // All three reads must succeed before anything changes; fields are assigned
                // directly so the setters do not write back to the module.
                _channelRange = (ChannelRange)range;
                _isEnabled = isActive;
                // While the channel is active, a module value that differs from the local one is
                // overwritten with the local value; otherwise the module's value is adopted.
                if (IsChannelActive && value != _value)
                    WriteValue();
                else
                    _value = value;
                RaisePropertyChanged(nameof(ChannelRange), nameof(IsEnabled), nameof(OutputValue), nameof(Value));
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{B91B1FF8-5613-446C-9CB4-E66C1686AFC8}");
            }
        }

        public override void SetLastValue(double value)
        {
            // An inactive channel ignores the reading and is switched off on the module.
            if (!IsChannelActive)
            {
                IsEnabled = false;
                return;
            }
            // NaN counts as 0.
            SignalValue = double.IsNaN(value) ? 0 : value;
            ChannelLog.SignalLog(this);
            if (AnalogDevice != null)
            {
                if (AnalogDevice.Connection == null || !AnalogDevice.Connection.IsConnected)
                {
                    ChannelLog.AlarmLog(this, Properties.Resources.NoConnection);
                }
            }
            if (SignalValue > ScaleMax || SignalValue < ScaleMin)
            {
                ChannelLog.AlarmLog(this, string.Format(Properties.Resources.ConcentrationOutOfRange, SignalValue, ScaleMin, ScaleMax));
            }
        }

        public override ChannelBase FromProxy(ChannelBaseProxy proxy)
        {
            // The predicate picks out Value, SignalValue and OutputValue, the three live output
            // properties.
            proxy.CopyTo(this, (name, k) => name == nameof(Value) || name == nameof(SignalValue) || name == nameof(OutputValue));
            ApplyProviderSettings(proxy);
            return this;
        }

        public override ChannelBaseProxy ToProxy()
        {
            var proxy = FillProviderSettings(this.CopyTo(new OutputChannelProxy()));
            // OutputValue is computed from the range and raw value and set on the proxy
            // explicitly.
            proxy.OutputValue = OutputValue;
            return proxy;
        }
    }
}
