/*
 * Holds the state of one analog input channel on an E12 device. Refresh reads the range, the raw
 * value and the enabled flag through Device. Setting Value converts the raw reading into the
 * engineering-unit OutValue using the range and the DiapasonMin/DiapasonMax span, then widens a
 * running min/max. Proxy conversion copies settings while keeping the live measurement properties
 * in a separate path, and also carries the data provider settings.
 */
using System;
using Rennodex.AnalogTransmitter.Helpers;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.Panel.Common.Primitives.Helpers;
using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter
{
    [Serializable]
    public class AnalogDeviceChannel : ChannelBase, IRefreshableChannel
    {
        /// <summary>
        /// Names passed to SetProperty for change notification of the min/max and output
        /// properties.
        /// </summary>
        public static string MinValuePropertyName = "MinValue";
        public static string MaxValuePropertyName = "MaxValue";
        public static string MinMaxStartTimePropertyName = "MinMaxStartTime";
        public static string OutValuePropertyName = "OutValue";
        private InputAnalogRange _range;
        private bool _isEnabled;
        private double _value;
        private double _outValue;
        /// <summary>
        /// NaN marks "no reading yet". CalcMinMax replaces it with the first OutValue it sees.
        /// </summary>
        private double _minValue = Double.NaN;
        private double _maxValue = Double.NaN;
        private DateTime _minMaxStartTime = DateTime.Now;
        private IE12Device _device;
        private DigitalChannelCommandType _commandType;

        public AnalogDeviceChannel()
        { }
        [XmlIgnore]
        public InputAnalogRange Range
        {
            get { return _range; }
            set
            {
                _range = value;
                RaisePropertyChanged("Range");
            }
        }
        [XmlIgnore]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            // The field is always stored. The device write and the notification are skipped when
            // there is no Device.
            set
            {
                _isEnabled = value;
                if (Device == null)
                {
                    return;
                }
                Device.E12.SetAnalogChannelInputIsActive(Number, value);
                RaisePropertyChanged("IsEnabled");
            }
        }
        [XmlIgnore]
        public double Value
        {
            get { return _value; }
            // The order matters. CalcMinMax reads OutValue, so CalcOutValue must run first or
            // min/max would track the previous reading.
            set
            {
                SetProperty(ref _value, value, "Value");
                CalcOutValue(value);
                CalcMinMax(OutValue);
            }
        }
        public double MinValue
        {
            get { return _minValue; }
            set { SetProperty(ref _minValue, value, MinValuePropertyName); }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value, MaxValuePropertyName); }
        }

        public DateTime MinMaxStartTime
        {
            get
            {
                return _minMaxStartTime;
            }
            set
            {
                SetProperty(ref _minMaxStartTime, value, MinMaxStartTimePropertyName);
            }
        }

        /// <summary>
        /// Starts a new min/max window at the current OutValue, so both bounds equal it until later
        /// readings widen them.
        /// </summary>
        public void ResetMinMax()
        {
            MinValue = OutValue;
            MaxValue = OutValue;
            MinMaxStartTime = DateTime.Now;
        }

        /// <summary>
        /// Maps the raw reading linearly from the input span onto DiapasonMin..DiapasonMax. For the
        /// 4–20 mA ranges the span is 4..20. For example, 12 with diapason 0..100 gives
        /// (12-4)/16*100 = 50. Every other range uses 0..20, so 10 gives 50. Nothing is clamped, so
        /// a reading outside the span gives a value outside the diapason.
        /// </summary>
        private void CalcOutValue(double value)
        {
            int minMaAndBurnOutMa = (Range == InputAnalogRange.mA420 || Range == InputAnalogRange.mA420BurnOut) ? 4 : 0;
            int maMaAndBurnOutMa = 20;
            OutValue = (((value -  minMaAndBurnOutMa) / (maMaAndBurnOutMa - minMaAndBurnOutMa)) * (this.DiapasonMax - this.DiapasonMin)) + this.DiapasonMin;
        }

        /// <summary>
        /// On the first call both bounds are seeded with the value. After that, each bound moves
        /// only outward.
        /// </summary>
        private void CalcMinMax(double value)
        {
            if (Double.IsNaN(MinValue))
            {
                MinValue = value;
            }
            if (Double.IsNaN(MaxValue))
            {
                MaxValue = value;
            }
            MinValue = Math.Min(value,MinValue);
            MaxValue = Math.Max(value, MaxValue);
        }
        [XmlIgnore]
        public double OutValue
        {
            get
            {
                return _outValue;
            }
            set
            {
                
                SetProperty(ref _outValue, value,OutValuePropertyName);
            }
        }
        [XmlIgnore]
        internal IE12Device Device
        {
            get { return _device; }
            set { SetProperty(ref _device, value, "Device"); }
        }
        public DigitalChannelCommandType CommandType
        {
            get { return _commandType;}
            set { SetProperty(ref _commandType, value, "CommandType"); }
        }

        private double _diapasonMin;
        public double DiapasonMin
        {
            get { return _diapasonMin; }
            set { SetProperty(ref _diapasonMin, value, "DiapasonMin"); }
        }

        private double _diapasonMax;
        public double DiapasonMax
        {
            get { return _diapasonMax; }
            set { SetProperty(ref _diapasonMax, value, "DiapasonMax"); }
        }


        public override void SetLastValue(double value)
        {
            
        }

        /// <summary>
        /// The predicate selects Value, MinValue, MaxValue, MinMaxStartTime and OutValue by name
        /// for CopyTo's filtering. Provider settings are then applied according to the
        /// DataProviderId in effect after the copy.
        /// </summary>
        public override ChannelBase FromProxy(ChannelBaseProxy proxy)
        {
            proxy.CopyTo(this, (name, _) => name == "Value" || name == "MinValue" || name == "MaxValue" || name == "MinMaxStartTime" || name == "OutValue");
            ApplyProviderSettings(proxy);
            return this;
        }

        public override ChannelBaseProxy ToProxy()
        {
            var source = new AnalogDeviceChannelProxy();
            this.CopyTo(source);
            return FillProviderSettings(source);
        }

        /// <summary>
        /// Returns silently without a device or E12. The range is read before the value so that the
        /// conversion in the Value setter uses the current range.
        /// </summary>
        public void Refresh()
        {
            if (Device == null || Device.E12 == null) return;

            Range = (InputAnalogRange)(Device.E12.GetAnalogChannelInputRange(Number));

            Value = Device.E12.GetAnalogInputValue(Number);

            // The field is set directly rather than through IsEnabled, whose setter would write
            // the flag back to the device.
            _isEnabled = Device.E12.GetAnalogChannelInputIsActive(Number);
            RaisePropertyChanged("IsEnabled");
        }
    }
}
