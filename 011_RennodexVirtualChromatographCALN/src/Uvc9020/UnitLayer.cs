/*
 * Defines two configuration blocks: Diagnosis holds eleven byte-sized values, and Channel holds a
 * float time constant plus three enum settings. Both follow one pattern. Private backing fields
 * are exposed as ConfigParameter properties whose setters go through SetProperty. An explicit
 * IBinarySerializable.Serialize passes every property to a Wrapper as a getter and setter pair in
 * a fixed order. An identifier is set once in the constructor and exposed only through
 * IComposite.Id.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class Diagnosis : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        private readonly string _id;
        private byte _vccCheck;
        private byte _vddCheck;
        private byte _vssCheck;
        private byte _dcCheck;
        private byte _wPowerCheck;
        private byte _signalICheck;
        private byte _signalIiCheck;
        private byte _diiLampOn;
        private byte _calibration;
        private byte _wLampOn;
        private byte _cutFilterCheck;

        string IComposite.Id => _id;

        /// <summary>
        /// The calls follow declaration order, one byte each. Each setter lambda assigns through
        /// the property, so values the Wrapper supplies pass through SetProperty like any other
        /// assignment. Inserting a check anywhere but the end moves every check after it.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => VccCheck, v => VccCheck = v);
            wrapper.AsByte(() => VddCheck, v => VddCheck = v);
            wrapper.AsByte(() => VssCheck, v => VssCheck = v);
            wrapper.AsByte(() => DcCheck, v => DcCheck = v);
            wrapper.AsByte(() => WPowerCheck, v => WPowerCheck = v);
            wrapper.AsByte(() => SignalICheck, v => SignalICheck = v);
            wrapper.AsByte(() => SignalIICheck, v => SignalIICheck = v);
            wrapper.AsByte(() => DIILampOn, v => DIILampOn = v);
            wrapper.AsByte(() => Calibration, v => Calibration = v);
            wrapper.AsByte(() => WLampOn, v => WLampOn = v);
            wrapper.AsByte(() => CutFilterCheck, v => CutFilterCheck = v);
        }

        [ConfigParameter]
        public byte VccCheck
        {
            get { return _vccCheck; }
            set { SetProperty(ref _vccCheck, value, nameof(VccCheck)); }
        }

        [ConfigParameter]
        public byte VddCheck
        {
            get { return _vddCheck; }
            set { SetProperty(ref _vddCheck, value, nameof(VddCheck)); }
        }

        [ConfigParameter]
        public byte VssCheck
        {
            get { return _vssCheck; }
            set { SetProperty(ref _vssCheck, value, nameof(VssCheck)); }
        }

        [ConfigParameter]
        public byte DcCheck
        {
            get { return _dcCheck; }
            set { SetProperty(ref _dcCheck, value, nameof(DcCheck)); }
        }

        [ConfigParameter]
        public byte WPowerCheck
        {
            get { return _wPowerCheck; }
            set { SetProperty(ref _wPowerCheck, value, nameof(WPowerCheck)); }
        }

        [ConfigParameter]
        public byte SignalICheck
        {
            get { return _signalICheck; }
            set { SetProperty(ref _signalICheck, value, nameof(SignalICheck)); }
        }

        [ConfigParameter]
        public byte SignalIICheck
        {
            get { return _signalIiCheck; }
            set { SetProperty(ref _signalIiCheck, value, nameof(SignalIICheck)); }
        }

        [ConfigParameter]
        public byte DIILampOn
        {
            get { return _diiLampOn; }
            set { SetProperty(ref _diiLampOn, value, nameof(DIILampOn)); }
        }

        [ConfigParameter]
        public byte Calibration
        {
            get { return _calibration; }
            set { SetProperty(ref _calibration, value, nameof(Calibration)); }
        }

        [ConfigParameter]
        public byte WLampOn
        {
            get { return _wLampOn; }
            set { SetProperty(ref _wLampOn, value, nameof(WLampOn)); }
        }

        [ConfigParameter]
        public byte CutFilterCheck
        {
            get { return _cutFilterCheck; }
            set { SetProperty(ref _cutFilterCheck, value, nameof(CutFilterCheck)); }
        }

        /// <summary>
        /// The default identifier is "Diagnosis", and the readonly field keeps whatever string is
        /// passed fixed after construction.
        /// </summary>
        public Diagnosis(string id = "Diagnosis")
        {
            _id = id;
        }
    }

    /// <summary>
    /// Channel mixes one float with three enums, and all its settings are ConfigParameter, unlike
    /// SigOut, whose properties are ModeParameter.
    /// </summary>
    internal class Channel : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        private readonly string _id;
        private float _timeConst;
        private ChannelAutoZero _autoZero;
        private ChannelAutoOffset _autoOffset;
        private ChannelDataFilter _dataFilter;

        string IComposite.Id => _id;

        /// <summary>
        /// TimeConst goes first as a Single, and the three enum settings follow through AsByte. As
        /// in Diagnosis, each setter lambda assigns through the property, so values supplied by the
        /// Wrapper reach SetProperty.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => TimeConst, v => TimeConst = v);
            wrapper.AsByte(() => AutoZero, v => AutoZero = v);
            wrapper.AsByte(() => AutoOffset, v => AutoOffset = v);
            wrapper.AsByte(() => DataFilter, v => DataFilter = v);
        }

        /// <summary>
        /// This class places no bound on TimeConst: any float, including zero or a negative value,
        /// reaches SetProperty unchanged.
        /// </summary>
        [ConfigParameter]
        public float TimeConst
        {
            get { return _timeConst; }
            set { SetProperty(ref _timeConst, value, nameof(TimeConst)); }
        }

        [ConfigParameter]
        public ChannelAutoZero AutoZero
        {
            get { return _autoZero; }
            set { SetProperty(ref _autoZero, value, nameof(AutoZero)); }
        }

        [ConfigParameter]
        public ChannelAutoOffset AutoOffset
        {
            get { return _autoOffset; }
            set { SetProperty(ref _autoOffset, value, nameof(AutoOffset)); }
        }

        [ConfigParameter]
        public ChannelDataFilter DataFilter
        {
            get { return _dataFilter; }
            set { SetProperty(ref _dataFilter, value, nameof(DataFilter)); }
        }

        /// <summary>
        /// The default identifier is "Channel"; pass distinct strings when several channels exist
        /// so their IComposite.Id values differ.
        /// </summary>
        public Channel(string id = "Channel")
        {
            _id = id;
        }
    }
}
