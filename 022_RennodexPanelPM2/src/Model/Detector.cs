/*
 * Models one amplifier detector channel: it mirrors this detector's part of several instrument
 * packets into bindable properties and turns raw measured samples into scaled signal values. The
 * constructor stores the packets and builds a FlatParams view whose visible properties are
 * narrowed by PropertyFilter according to detector type. CreatePackets then registers
 * property-to-packet maps in a PropertyMapper keyed by packet and subscribes to each packet's
 * Updated event. When a packet updates, PacketUpdated runs that packet's maps toward the detector,
 * while TransferConfig and TransferMode run chosen maps toward the packets. The detector's own
 * MeasuredPacket feeds MeasuredPacketUpdated, which scales every sample with CalcSampleValue using
 * Scale and correction settings kept in InstrumentSettings, and Dispose detaches every handler
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// Array-valued packet fields are read and written only at this detector's Index or at Number -
    /// 1, so the class touches only its own entries in each array.
    /// </summary>
    internal class Detector : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice, IModeDevice<byte>
    {
        #region [ Reflection Invokers Name ]

        /// <summary>
        /// These names are instance strings so that PropertyFilter can compare them with reflected
        /// PropertyInfo names and the setters below can pass an explicit name to SetProperty;
        /// renaming a property without its entry here breaks both.
        /// </summary>
        public string PolarityPropertyName = nameof(Polarity);
        public string UniqueNumberPropertyName = nameof(UniqueNumber);
        public string SerialPropertyName = nameof(Serial);
        public string DetectorTypePropertyName = nameof(DetectorType);
        public string DetectorSubTypePropertyName = nameof(DetectorSubType);
        public string HardVersionPropertyName = nameof(HardVersion);
        public string ModuleNamePropertyName = nameof(ModuleName);
        public string VersionPropertyName = nameof(Version);
        public string LoaderIdPropertyName = nameof(LoaderId);
        public string GainPropertyName = nameof(Gain);

        #endregion

        /// <summary>
        /// This recognition entry drives the whole class: Type selects every type-specific branch,
        /// Index addresses the config and method arrays, Number the per-type arrays, and
        /// PhysicalAddress is matched against the measured and version packets.
        /// </summary>
        private readonly AmplifierRecognitionPacket.Detector _detector;
        private readonly IInstrument _instrument;
        private readonly ConfigPacket _configPacket;
        private readonly InstrumentSettings _settings;
        private readonly MethodPacket _methodPacket;
        private readonly StatePacket _statePacket;
        private readonly VersionsPacket1 _versionPacket;
        /// <summary>
        /// Holds only packets this detector creates itself, which is the measured packet made in
        /// CreatePackets; the packets passed to the constructor are not listed here.
        /// </summary>
        private readonly List<IPacket<byte>> _packets;
        /// <summary>
        /// Keyed by packet instance, so _mapper[packet] returns the maps registered for that packet
        /// and PacketUpdated can find them from the event sender alone.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();
        private readonly FlatParams<byte> _flatParams;
        /// <summary>
        /// Not readonly because it is assigned inside CreatePackets rather than in the constructor
        /// body.
        /// </summary>
        private MeasuredPacket<DetectorSample> _measuredPacket;
        private readonly DetectorsPacket _detectorsPacket;
        private readonly IgnitionPacket _ignitionPacket;
        private readonly AdditionalDetectorsPacket _additionalDetectorsPacket;
        private readonly AmpSpecialInformationPacket _ampSpecialInformationPacket;

        public IEnumerable<IPacket<byte>> Packets => _packets;

        public FlatParams<byte> FlatParams => _flatParams;

        /// <summary>
        /// Detector type name, for example "FID" for AmplifierDetectors.FID; together with Number
        /// it prefixes this detector's settings keys.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// One-based: recognition Number 0 becomes 1, so every per-type array lookup below uses
        /// Number - 1 to get back to the zero-based slot.
        /// </summary>
        public int Number { get; private set; }

        public Detector(AmplifierRecognitionPacket.Detector detector, IInstrument instrument,
            ConfigPacket configPacket, DetectorsPacket detectorsPacket,
            IgnitionPacket ignitionPacket, AdditionalDetectorsPacket additionalDetectorsPacket,
            InstrumentSettings settings, MethodPacket methodPacket, StatePacket statePacket,
            VersionsPacket1 versionPacket, AmpSpecialInformationPacket ampSpecialInformationPacket)
        {
            _detector = detector;
            _instrument = instrument;
            _configPacket = configPacket;
            _detectorsPacket = detectorsPacket;
            _ignitionPacket = ignitionPacket;
            _additionalDetectorsPacket = additionalDetectorsPacket;
            _settings = settings;
            _methodPacket = methodPacket;
            _statePacket = statePacket;
            _versionPacket = versionPacket;
            _ampSpecialInformationPacket = ampSpecialInformationPacket;
            Id = detector.Type.ToString();
            Number = detector.Number + 1;
            _packets = new List<IPacket<byte>>();
            // FlatParams receives PropertyFilter, so the properties it exposes depend on this
            // detector's type.
            _flatParams = new FlatParams<byte>(this, instrument, PropertyFilter);
            // Runs last because its maps close over the fields assigned above and it subscribes to
            // the packets' Updated events.
            CreatePackets();
        }

        /// <summary>
        /// Returns false to hide a reflected property for this detector and true otherwise. Rules
        /// are checked in sequence and the first hide that matches wins; a property named in no
        /// rule is always shown.
        /// </summary>
        private bool PropertyFilter(PropertyInfo prop)
        {
            // Reads the live packet value, so Version and LoaderId are hidden while the amplifier
            // reports UniqueNumber 0. Any exception thrown while reading it is caught and ignored,
            // and filtering goes on with the type rules.
            try
            {

                if (_ampSpecialInformationPacket.UniqueNumber == 0)
                {
                    if (prop.Name == VersionPropertyName || prop.Name == LoaderIdPropertyName)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Power, Offset, Spiral, Inversion and the two readiness warnings have packet maps
            // only for TCD and CCD, so they are hidden for every other type.
            if (_detector.Type != AmplifierDetectors.TCD && _detector.Type != AmplifierDetectors.CCD)
            {
                if (prop.Name == PowerPropertyName || prop.Name == OffsetPropertyName ||
                    prop.Name == SpiralPropertyName ||
                    prop.Name == InversionPropertyName || prop.Name == IsNotReadyPropertyName ||
                    prop.Name == IsSpiralOffPropertyName)
                {
                    return false;
                }
            }

            // Lamp is kept only for PID and Current only for ECD, matching the single-type maps in
            // CreatePackets.
            if (_detector.Type != AmplifierDetectors.PID && prop.Name == LampPropertyName)
            {
                return false;
            }

            if (_detector.Type != AmplifierDetectors.ECD && prop.Name == CurrentPropertyName)
            {
                return false;
            }

            // The ADC branch of CalcSampleValue never uses the correction code, so Correction is
            // hidden for ADC.
            if (_detector.Type == AmplifierDetectors.ADC && prop.Name == CorrectionPropertyName)
            {
                return false;
            }

            // FID always uses the quadratic formula in CalcSampleValue whatever the correction
            // mode, so all three correction properties are hidden for FID.
            if (_detector.Type == AmplifierDetectors.FID)
            {
                if (prop.Name == ManualCorrectionProperty || prop.Name == CorrectionPropertyName ||
                    prop.Name == AutoCorrectionProperty)
                {
                    return false;
                }
            }

            // SupplyMPT and the two zero backgrounds are mapped only for FPD.
            if (_detector.Type != AmplifierDetectors.FPD)
            {
                if (prop.Name == SupplyMptPropertyName || prop.Name == ZeroBackgroundAPropertyName ||
                    prop.Name == ZeroBackgroundBPropertyName)
                {
                    return false;
                }
            }

            // The flame increment and NoFlame are shown only for the three flame types FID, FPD
            // and NPD.
            if (_detector.Type != AmplifierDetectors.FID && _detector.Type != AmplifierDetectors.FPD && _detector.Type != AmplifierDetectors.NPD)
            {
                if (prop.Name == IgnitionFlameIncrementPropertyName || prop.Name == NoFlamePropertyName)
                {
                    return false;
                }
            }

            // Supply and Voltage come from the additional packet's HID arrays and are shown only
            // for HID.
            if (_detector.Type != AmplifierDetectors.HID)
            {
                if (prop.Name == SupplyPropertyName || prop.Name == VoltagePropertyName)
                {
                    return false;
                }
            }

            // Polarity and Gain drive the ADC branch of CalcSampleValue and are kept only for ADC.
            if (_detector.Type != AmplifierDetectors.ADC && prop.Name == PolarityPropertyName)
            {
                return false;
            }

            if (_detector.Type != AmplifierDetectors.ADC && prop.Name == GainPropertyName)
            {
                return false;
            }

            return true;
        }

        #region [ Созданные пакеты ]

        /// <summary>
        /// Each AddMap call takes, in order, a setter and getter for the detector property and a
        /// setter and getter for the packet field. Enum-typed packet fields are stored as int
        /// properties and cast in both directions.
        /// </summary>
        private void CreatePackets()
        {
            // Config and method maps address their arrays by _detector.Index, while the per-type
            // arrays further down use Number - 1.
            var config = _mapper[_configPacket];

            config.AddMap<Frequency>(frequency => Frequency = (int)frequency,
                () => (Frequency)Frequency,
                frequency => _configPacket.Detectors[_detector.Index].Frequency = frequency,
                () => _configPacket.Detectors[_detector.Index].Frequency);

            // A Start value taken from the config packet that differs from the current one also
            // raises StartChanged through the property setter.
            config.AddMap<DetectorStart>(start => Start = (int)start,
                () => (DetectorStart)Start,
                start => _configPacket.Detectors[_detector.Index].Start = start,
                () => _configPacket.Detectors[_detector.Index].Start);

            config.AddMap<DetectorThermostat>(thermostat => Thermostat = (int)thermostat,
                () => (DetectorThermostat)Thermostat,
                thermostat => _configPacket.Detectors[_detector.Index].Thermostat = thermostat,
                () => _configPacket.Detectors[_detector.Index].Thermostat);


            // Activity is the only method-packet map, so TransferMode pushes just this value.
            _mapper[_methodPacket].AddMap<bool>(activity => Activity = activity,
                () => Activity,
                activity => _methodPacket.DetectorsActivity[_detector.Index] = activity,
                () => _methodPacket.DetectorsActivity[_detector.Index]);

            var detectors = _mapper[_detectorsPacket];
            var states = _mapper[_statePacket];
            // Only the branches that match this detector's type register maps, so an instance
            // never holds maps for another type's array entries.
            if (_detector.Type == AmplifierDetectors.ADC)
            {
                // Polarity and Gain are held as int on the detector and cast to the packet's
                // Polarity and Gain enums; Adcs is indexed by the per-type number.
                detectors.AddMap<int>(polarity => Polarity = polarity,
                    () => Polarity,
                    polarity => _detectorsPacket.Adcs[Number - 1].Polarity = (Polarity)polarity,
                    () => (int)(_detectorsPacket.Adcs[Number - 1].Polarity));

                detectors.AddMap<int>(gain => Gain = gain,
                    () => Gain,
                    gain => _detectorsPacket.Adcs[Number - 1].Gain = (Gain)gain,
                    () => (int)(_detectorsPacket.Adcs[Number - 1].Gain));
            }

            if (_detector.Type == AmplifierDetectors.TCD)
            {
                // The gas type is carried in the int Power property and cast to and from
                // DetectorGasType.
                detectors.AddMap<DetectorGasType>(gasType => Power = (int)gasType,
                    () => (DetectorGasType)Power,
                    gasType => _detectorsPacket.Tcds[Number - 1].GasType = gasType,
                    () => _detectorsPacket.Tcds[Number - 1].GasType);

                detectors.AddMap<double>(offset => Offset = offset,
                    () => Offset,
                    offset => _detectorsPacket.Tcds[Number - 1].Offset = offset,
                    () => _detectorsPacket.Tcds[Number - 1].Offset);

                detectors.AddMap<bool>(spiral => Spiral = spiral,
                    () => Spiral,
                    spiral => _detectorsPacket.Tcds[Number - 1].Spiral = spiral,
                    () => _detectorsPacket.Tcds[Number - 1].Spiral);

                detectors.AddMap<bool>(inversion => Inversion = inversion,
                    () => Inversion,
                    inversion => _detectorsPacket.Tcds[Number - 1].Inversion = inversion,
                    () => _detectorsPacket.Tcds[Number - 1].Inversion);

                // The state maps have a packet setter that does nothing, so readiness and spiral
                // warnings can only flow from the state packet to the detector and are never
                // written back.
                states.AddMap<bool>(notReady => IsNotReady = notReady,
                    () => IsNotReady,
                    b => { },
                    () => _statePacket.TcdNotReady[Number - 1]);

                // The value is inverted on read: the packet reports whether the spiral is on and
                // the property reports that it is off, so TcdSpiralIsOn false gives IsSpiralOff
                // true.
                states.AddMap<bool>(notOff => IsSpiralOff = notOff,
                    () => IsSpiralOff,
                    b => { },
                    () => !_statePacket.TcdSpiralIsOn[Number - 1]);
            }

            if (_detector.Type == AmplifierDetectors.CCD)
            {
                // Same maps as the TCD branch, against the Ccds array and the CCD state flags.
                detectors.AddMap<DetectorGasType>(gasType => Power = (int)gasType,
                    () => (DetectorGasType)Power,
                    gasType => _detectorsPacket.Ccds[Number - 1].GasType = gasType,
                    () => _detectorsPacket.Ccds[Number - 1].GasType);

                detectors.AddMap<double>(offset => Offset = offset,
                    () => Offset,
                    offset => _detectorsPacket.Ccds[Number - 1].Offset = offset,
                    () => _detectorsPacket.Ccds[Number - 1].Offset);

                detectors.AddMap<bool>(spiral => Spiral = spiral,
                    () => Spiral,
                    spiral => _detectorsPacket.Ccds[Number - 1].Spiral = spiral,
                    () => _detectorsPacket.Ccds[Number - 1].Spiral);

                detectors.AddMap<bool>(inversion => Inversion = inversion,
                    () => Inversion,
                    inversion => _detectorsPacket.Ccds[Number - 1].Inversion = inversion,
                    () => _detectorsPacket.Ccds[Number - 1].Inversion);

                states.AddMap<bool>(notReady => IsNotReady = notReady,
                    () => IsNotReady,
                    b => { },
                    () => _statePacket.CcdNotReady[Number - 1]);

                states.AddMap<bool>(notOff => IsSpiralOff = notOff,
                    () => IsSpiralOff,
                    b => { },
                    () => !_statePacket.CcdSpiralIsOn[Number - 1]);
            }

            if (_detector.Type == AmplifierDetectors.ECD)
            {
                detectors.AddMap<double>(current => Current = current,
                    () => Current,
                    current => _detectorsPacket.Ecds[Number - 1].Current = current,
                    () => _detectorsPacket.Ecds[Number - 1].Current);
            }

            if (_detector.Type == AmplifierDetectors.PID)
            {
                // PidLamp and the FPD fields below are single values rather than arrays, so they
                // need no per-type index.
                detectors.AddMap<bool>(lamp => Lamp = lamp,
                    () => Lamp,
                    lamp => _detectorsPacket.PidLamp = lamp,
                    () => _detectorsPacket.PidLamp);
            }

            if (_detector.Type == AmplifierDetectors.FPD)
            {
                // SupplyMPT is mapped to the packet's Fpd800V flag.
                detectors.AddMap<bool>(mpt => SupplyMPT = mpt,
                    () => SupplyMPT,
                    mpt => _detectorsPacket.Fpd800V = mpt,
                    () => _detectorsPacket.Fpd800V);

                detectors.AddMap<double>(background => ZeroBackgroundA = background,
                    () => ZeroBackgroundA,
                    background => _detectorsPacket.Fey1Background = background,
                    () => _detectorsPacket.Fey1Background);


                detectors.AddMap<double>(background => ZeroBackgroundB = background,
                    () => ZeroBackgroundB,
                    background => _detectorsPacket.Fey2Background = background,
                    () => _detectorsPacket.Fey2Background);
            }

            // FID and FPD flame increments come from per-type arrays and the NPD increment from a
            // single field; NoFlame is mapped only for FID and FPD.
            var ignition = _mapper[_ignitionPacket];

            if (_detector.Type == AmplifierDetectors.FID)
            {
                ignition.AddMap<double>(increment => IgnitionFlameIncrement = increment,
                    () => IgnitionFlameIncrement,
                    increment => _ignitionPacket.FidsFlameIncrement[Number - 1] = increment,
                    () => _ignitionPacket.FidsFlameIncrement[Number - 1]);
                // NoFlame is read from the per-type flag array and, like the other state maps,
                // never written back.
                states.AddMap<bool>(notFlame => NoFlame = notFlame,
                    () => NoFlame,
                    b => { },
                    () => _statePacket.FidNoFlame[Number - 1]);
            }


            if (_detector.Type == AmplifierDetectors.FPD)
            {
                ignition.AddMap<double>(increment => IgnitionFlameIncrement = increment,
                    () => IgnitionFlameIncrement,
                    increment => _ignitionPacket.FpdsFlameIncrement[Number - 1] = increment,
                    () => _ignitionPacket.FpdsFlameIncrement[Number - 1]);
                states.AddMap<bool>(notFlame => NoFlame = notFlame,
                    () => NoFlame,
                    b => { },
                    () => _statePacket.FpdNoFlame[Number - 1]);
            }
            
            if (_detector.Type == AmplifierDetectors.NPD)
            {
                ignition.AddMap<double>(increment => IgnitionFlameIncrement = increment,
                    () => IgnitionFlameIncrement,
                    increment => _ignitionPacket.NpdFlameIncrement = increment,
                    () => _ignitionPacket.NpdFlameIncrement);
            }

            if (_detector.Type == AmplifierDetectors.HID)
            {
                // Both HID maps use the additional-detectors packet, which CreatePackets
                // subscribes to for every detector type.
                var additional = _mapper[_additionalDetectorsPacket];
                additional.AddMap<bool>(power => Supply = power,
                    () => Supply,
                    b => _additionalDetectorsPacket.HidsPower[Number - 1] = b,
                    () => _additionalDetectorsPacket.HidsPower[Number - 1]);
                additional.AddMap<double>(voltage => Voltage = voltage,
                    () => Voltage,
                    d => _additionalDetectorsPacket.HidsVoltage[Number - 1] = d,
                    () => _additionalDetectorsPacket.HidsVoltage[Number - 1]);
            }


            // Identification maps from the special-information packet are registered for every
            // detector type.
            _mapper[_ampSpecialInformationPacket].AddMap<uint>(n=>UniqueNumber=n,()=>UniqueNumber,u=>_ampSpecialInformationPacket.UniqueNumber=u,()=>_ampSpecialInformationPacket.UniqueNumber);
            // Strings pass through NormalizeString on their way to the property, so a NUL-padded
            // "AB\0\0" shows as "AB"; the packet side is written as-is.
            _mapper[_ampSpecialInformationPacket].AddMap<string>(s=>Serial=NormalizeString(s),()=>Serial,s=>_ampSpecialInformationPacket.Serial=s,()=>_ampSpecialInformationPacket.Serial);
            // Type and SubType are bytes in the packet and int on the detector, cast back to byte
            // for the detector getter.
            _mapper[_ampSpecialInformationPacket].AddMap<byte>(s=>DetectorType=s,()=>(byte)DetectorType,b=>_ampSpecialInformationPacket.Type=b,()=>_ampSpecialInformationPacket.Type);
            _mapper[_ampSpecialInformationPacket].AddMap<byte>(s=>DetectorSubType=s,()=>(byte)DetectorSubType,b=>_ampSpecialInformationPacket.SubType=b,()=>_ampSpecialInformationPacket.SubType);
            _mapper[_ampSpecialInformationPacket].AddMap<ushort>(s=>HardVersion=s,()=>HardVersion,u=>_ampSpecialInformationPacket.HardVersion=u,()=>_ampSpecialInformationPacket.HardVersion);
            _mapper[_ampSpecialInformationPacket].AddMap<string>(s=>ModuleName=NormalizeString(s),()=>ModuleName,s=>_ampSpecialInformationPacket.ModuleName=s,()=>_ampSpecialInformationPacket.ModuleName);
            _mapper[_ampSpecialInformationPacket].AddMap<string>(s=>Version=NormalizeString(s),()=>Version,s=>_ampSpecialInformationPacket.SoftVersion=s,()=>_ampSpecialInformationPacket.SoftVersion);
            _mapper[_ampSpecialInformationPacket].AddMap<string>(s=>LoaderId=NormalizeString(s),()=>LoaderId,s=>_ampSpecialInformationPacket.LoaderId=s,()=>_ampSpecialInformationPacket.LoaderId);
            // This map cannot write to the packet. Its packet getter is VersionReceived, which
            // returns the current value for version packets addressed to other detectors.
            _mapper[_versionPacket].AddMap<string>(s=>AmpVersion=s,()=>AmpVersion,s=>{},VersionReceived);


            // Every packet passed to the constructor uses the same PacketUpdated handler, which
            // dispatches on the sender.
            _ampSpecialInformationPacket.Updated += PacketUpdated;
            _methodPacket.Updated += PacketUpdated;
            _configPacket.Updated += PacketUpdated;
            _detectorsPacket.Updated += PacketUpdated;
            // Its Id is this detector's physical address. It gets its own handler because its
            // samples are computed rather than mapped.
            _packets.Add(_measuredPacket = new MeasuredPacket<DetectorSample>(4)
                {Id = _detector.PhysicalAddress});
            _measuredPacket.Updated += MeasuredPacketUpdated;
            _ignitionPacket.Updated += PacketUpdated;
            _additionalDetectorsPacket.Updated += PacketUpdated;
            _statePacket.Updated += PacketUpdated;
            _versionPacket.Updated += PacketUpdated;
        }

        /// <summary>
        /// Returns null for null or empty input, otherwise the characters before the first NUL, so
        /// "1.04\0\0x" becomes "1.04"; a string with no NUL comes back whole as a new string.
        /// </summary>
        private static string NormalizeString(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            return 
                new string(source
                    .TakeWhile(c => c!=0)
                    .ToArray());
        }

       

        #endregion

        /// <summary>
        /// The version packet carries an Index, so when that Index is another physical address the
        /// current AmpVersion is returned and the property keeps its value. Otherwise every NUL is
        /// removed from the reported version, not only the trailing ones.
        /// </summary>
        private string VersionReceived()
        {
            if( _versionPacket.Index!=_detector.PhysicalAddress)
            {
                return AmpVersion;
            }

            return _versionPacket.Version.Replace("\0", "");
        }

        #region [ Полученные пакеты ]

        private string _ampVersion;

        [MeasuredParameter]
        public string AmpVersion
        {
            get => _ampVersion;
            // After storing the value, the last dot-separated part sets Correction by parity:
            // "3.2.7" gives 7, odd, so Correction is 1, and "3.2.8" gives 0. A value without dots
            // is parsed whole, and a non-numeric last part leaves Correction unchanged.
            set
            {
                SetProperty(ref _ampVersion, value);
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                var arr = value.Split('.');
                var last = arr.Last();
                if (int.TryParse(last, out var corrector))
                {
                    Correction = corrector % 2 == 0 ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// The sender is the packet that raised Updated; indexing the mapper with it runs only that
        /// packet's maps, so one handler serves every mapped packet.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        #region [ Данные для графика ]

        /// <summary>
        /// M becomes true when any sample is flagged as analysis, and false when none are or there
        /// are no samples. Signal is replaced by a new array holding every raw value passed through
        /// CalcSampleValue, in sample order.
        /// </summary>
        private void MeasuredPacketUpdated(object sender, EventArgs e)
        {
            M = _measuredPacket.Samples.Any(s => s.IsAnalysis);

            Signal = _measuredPacket.Samples.Select(s => CalcSampleValue(s.Value)).ToArray();
        }

        private double[] _signal;

        [MeasuredParameter(Alias = "S")]
        public double[] Signal
        {
            get => _signal;
            // Raises PropertyChanged on every assignment, even of an equal array, because it
            // bypasses SetProperty.
            set
            {
                _signal = value;
                RaisePropertyChanged(nameof(Signal));
            }
        }

        private bool _m;

        [MeasuredParameter]
        public bool M
        {
            get => _m;
            set => SetProperty(ref _m, value);
        }

        #endregion

        #endregion

        #region [ Измерение данных ]

        public event Action<Detector> Started;
        
        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between check and call cannot lead to a null invocation.
        /// </summary>
        protected virtual void RaiseStarted(Detector obj)
        {
            var handler = Started;
            handler?.Invoke(obj);
        }

        public event Action<Detector> Stopped;


        protected virtual void RaiseStopped(Detector obj)
        {
            var handler = Stopped;
            handler?.Invoke(obj);
        }
        #endregion
        #region [ Заданные параметры ]

        #region [ Настройка детектора ]

        private int _frequency;

        [AssignedParameter]
        public int Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value);
        }

        private int _start;

        [AssignedParameter]
        public int Start
        {
            get => _start;
            set
            {
                // StartChanged fires only when SetProperty reports a real change, so rereading an
                // unchanged config packet does not raise it.
                if( SetProperty(ref _start, value))
                {
                    RaiseStartChanged();
                }
            }
        }

        private bool _activity;

        [AssignedParameter]
        public bool Activity
        {
            get => _activity;
            set => SetProperty(ref _activity, value);
        }

        private int _thermostat;

        [AssignedParameter]
        public int Thermostat
        {
            get => _thermostat;
            set => SetProperty(ref _thermostat, value);
        }

        #endregion

        #region [ Коррекция ]

        /// <summary>
        /// Scale, AutoCorrection and ManualCorrection have no backing fields: each get reads
        /// InstrumentSettings under this detector's key, with defaults 1000.0, true and 0, and no
        /// packet feeds them.
        /// </summary>
        private const string ScaleProperty = "Scale";

        [AssignedParameter]
        public double Scale
        {
            // Every computed sample in CalcSampleValue is divided by Scale; a Scale of 0 makes
            // that double division yield infinity or NaN rather than throw.
            get => _settings.GetValue(GetSettingName(ScaleProperty), 1000.0);
            set
            {
                _settings.SetValue(GetSettingName(ScaleProperty), value);
                RaisePropertyChanged(ScaleProperty);
            }
        }

        private const string AutoCorrectionProperty = "AutoCorrection";

        [AssignedParameter]
        public bool AutoCorrection
        {
            // When this is true CalcSampleValue uses Correction, and when false it uses
            // ManualCorrection; both are bypassed while the packet's UniqueNumber is nonzero.
            get => _settings.GetValue(GetSettingName(AutoCorrectionProperty), true);
            set
            {
                _settings.SetValue(GetSettingName(AutoCorrectionProperty), value);
                RaisePropertyChanged(AutoCorrectionProperty);
            }
        }

        private const string ManualCorrectionProperty = "ManualCorrection";

        [AssignedParameter]
        public int ManualCorrection
        {
            get => _settings.GetValue(GetSettingName(ManualCorrectionProperty), 0);
            set
            {
                _settings.SetValue(GetSettingName(ManualCorrectionProperty), value);
                RaisePropertyChanged(ManualCorrectionProperty);
            }
        }

        /// <summary>
        /// Starts at 1 and changes only through AmpVersion's setter, so samples use 1 in auto mode
        /// until a version with a numeric last part arrives.
        /// </summary>
        private int _correction = 1;

        private const string CorrectionPropertyName = "Correction";

        [MeasuredParameter]
        public int Correction
        {
            get => _correction;
            set => SetProperty(ref _correction, value);
        }

        #endregion

        #region [ FID ]

        private int _polarity;

        [AssignedParameter]
        public int Polarity
        {
            get => _polarity;
            set => SetProperty(ref _polarity, value);
        }

        private int _power;
        /// <summary>
        /// For TCD and CCD this holds the DetectorGasType value as an int.
        /// </summary>
        private const string PowerPropertyName = "Power";

        [AssignedParameter]
        public int Power
        {
            get => _power;
            set => SetProperty(ref _power, value);
        }

        private double _offset;
        private const string OffsetPropertyName = "Offset";

        [AssignedParameter]
        public double Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value);
        }

        private bool _isNotReady;
        private const string IsNotReadyPropertyName = "IsNotReady";

        /// <summary>
        /// The three warning properties are set only from the state packet.
        /// </summary>
        [WarningParameter]
        public bool IsNotReady
        {
            get => _isNotReady;
            set => SetProperty(ref _isNotReady, value);
        }

        private bool _isSpiralOff;
        private const string IsSpiralOffPropertyName = "IsSpiralOff";

        [WarningParameter]
        public bool IsSpiralOff
        {
            get => _isSpiralOff;
            set => SetProperty(ref _isSpiralOff, value);
        }

        private bool _noFlame;
        private const string NoFlamePropertyName = "NoFlame";

        [WarningParameter]
        public bool NoFlame
        {
            get => _noFlame;
            set => SetProperty(ref _noFlame, value);
        }

        #endregion

        #region [ ECD ]

        private double _current;
        private const string CurrentPropertyName = "Current";

        [AssignedParameter]
        public double Current
        {
            get => _current;
            set => SetProperty(ref _current, value);
        }

        #endregion

        #region [ TCD ]

        private bool _spiral;
        private const string SpiralPropertyName = "Spiral";

        [AssignedParameter]
        public bool Spiral
        {
            get => _spiral;
            set => SetProperty(ref _spiral, value);
        }

        private bool _inversion;
        private const string InversionPropertyName = "Inversion";

        [AssignedParameter]
        public bool Inversion
        {
            get => _inversion;
            set => SetProperty(ref _inversion, value);
        }

        #endregion

        #region [ PID ]

        private bool _lamp;
        private const string LampPropertyName = "Lamp";

        [AssignedParameter]
        public bool Lamp
        {
            get => _lamp;
            set => SetProperty(ref _lamp, value);
        }

        #endregion

        #region [ FPD ]

        private bool _supplyMpt;
        private const string SupplyMptPropertyName = "SupplyMPT";

        [AssignedParameter]
        public bool SupplyMPT
        {
            get => _supplyMpt;
            set => SetProperty(ref _supplyMpt, value);
        }

        private double _zeroBackgroundA;
        private const string ZeroBackgroundAPropertyName = "ZeroBackgroundA";

        [AssignedParameter]
        public double ZeroBackgroundA
        {
            get => _zeroBackgroundA;
            set => SetProperty(ref _zeroBackgroundA, value);
        }

        private double _zeroBackgroundB;
        private const string ZeroBackgroundBPropertyName = "ZeroBackgroundB";

        [AssignedParameter]
        public double ZeroBackgroundB
        {
            get => _zeroBackgroundB;
            set => SetProperty(ref _zeroBackgroundB, value);
        }

        #endregion

        #region [ Ignition ]

        private double _ignitionFlameIncrement;
        private const string IgnitionFlameIncrementPropertyName = "IgnitionFlameIncrement";

        [AssignedParameter]
        public double IgnitionFlameIncrement
        {
            get => _ignitionFlameIncrement;
            set => SetProperty(ref _ignitionFlameIncrement, value);
        }

        #endregion

        #region [ HID ]

        private bool _supply;
        private const string SupplyPropertyName = "Supply";

        [AssignedParameter]
        public bool Supply
        {
            get => _supply;
            set => SetProperty(ref _supply, value);
        }

        private double _voltage;
        private const string VoltagePropertyName = "Voltage";

        [AssignedParameter]
        public double Voltage
        {
            get => _voltage;
            set => SetProperty(ref _voltage, value);
        }

        #endregion

        #endregion

        #region [ Параметры детектора ]

        /// <summary>
        /// Two-digit uppercase hex of the physical address, so 10 becomes "0A"; AddressB exposes
        /// the same byte unconverted.
        /// </summary>
        [MeasuredParameter]
        public string Address => _detector.PhysicalAddress.ToString("X2");

        public byte AddressB =>_detector.PhysicalAddress;

        private uint _uniqueNumber;

        /// <summary>
        /// Filled from the special-information packet, but PropertyFilter and CalcSampleValue read
        /// the packet's UniqueNumber directly rather than this property.
        /// </summary>
        [MeasuredParameter]
        public uint UniqueNumber
        {
            get => _uniqueNumber;
            set => SetProperty(ref _uniqueNumber, value);
        }

        private string _serial;

        [AssignedParameter]
        [MeasuredParameter]
        public string Serial
        {
            get => _serial;
            set => SetProperty(ref _serial, value, SerialPropertyName);
        }

        private int _detectorType;
        private int _detectorSubType;
        private ushort _hardVersion;

        [MeasuredParameter]
        public int DetectorType
        {
            get => _detectorType;
            set => SetProperty(ref _detectorType, value, DetectorTypePropertyName);
        }

        [MeasuredParameter]
        public int DetectorSubType
        {
            get => _detectorSubType;
            set => SetProperty(ref _detectorSubType, value, DetectorSubTypePropertyName);
        }

        [MeasuredParameter]
        public ushort HardVersion
        {
            get => _hardVersion;
            set => SetProperty(ref _hardVersion, value, HardVersionPropertyName);
        }

        private string _moduleName;

        [MeasuredParameter]
        public string ModuleName
        {
            get => _moduleName;
            set => SetProperty(ref _moduleName, value, ModuleNamePropertyName);
        }

        private string _version;

        [MeasuredParameter(Alias = "Version")]
        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value, VersionPropertyName);
        }

        private string _loaderId;

        [MeasuredParameter]
        public string LoaderId
        {
            get => _loaderId;
            set => SetProperty(ref _loaderId, value, LoaderIdPropertyName);
        }

        private int _gain;

        /// <summary>
        /// CalcSampleValue uses Gain as a shift count in the ADC branch, so Gain 3 divides by 8.
        /// </summary>
        [AssignedParameter]
        public int Gain
        {
            get => _gain;
            set => SetProperty(ref _gain, value, GainPropertyName);
        }

        #endregion

        #region [ Функции ]

        /// <summary>
        /// Turns one raw sample into a display value for this detector's type. The correction code
        /// is forced to 1 when the packet's UniqueNumber is nonzero; otherwise it is Correction in
        /// auto mode or ManualCorrection in manual mode. A code that matches neither Linear nor
        /// Quadratic leaves the sample unscaled.
        /// </summary>
        private double CalcSampleValue(double source)
        {
            int type = _ampSpecialInformationPacket.UniqueNumber != 0
                ? 1
                : AutoCorrection ? Correction : ManualCorrection;
           
            // For NPD, PID, ECD, PDD and HID the linear case gives source * 100 / 10.48575 /
            // Scale: 1048575 * 100 / 10.48575 = 10,000,000, and dividing by the default Scale 1000
            // gives 10000.
            switch (_detector.Type)
            {
                case AmplifierDetectors.FID:
                    // FID ignores the correction code and is always quadratic: source 1000 squared
                    // is 1,000,000, times 88.6759025724 / 100000 gives 886.759, and the default
                    // Scale 1000 gives about 0.8868.
                    return source * source * 88.6759025724 / 100000 / Scale;
                case AmplifierDetectors.NPD:
                case AmplifierDetectors.PID:
                case AmplifierDetectors.ECD:
                case AmplifierDetectors.PDD:
                case AmplifierDetectors.HID:
                    switch (type)
                    {
                        case (int)DetectorCorrection.Linear:
                            return source * 100 / 10.48575 / Scale;
                        case (int)DetectorCorrection.Quadratic:
                            return source * source * 88.6759025724 / 100000 / Scale;
                    }

                    break;
                // None returns the raw value with no Scale division; a type not listed also leaves
                // the switch and returns source unchanged.
                case AmplifierDetectors.None:
                    return source;
                case AmplifierDetectors.ADC:
                    // Source 1048575 gives val 10,000,000. Bipolar subtracts 5,000,000 to leave
                    // 5,000,000, while monopolar would halve instead. Gain 1 gives coef 2 and so
                    // 2,500,000, and Scale 1000 gives 2500. A Polarity that matches neither member
                    // skips the adjustment.
                    double val = source / 0.1048575;
                    // C# masks an int shift count to its low five bits, so Gain 32 gives coef 1.
                    var coef = 1 << Gain;
                    switch ((DetectorPolarity)Polarity)
                    {
                        case DetectorPolarity.MonoPolar:
                            val /= 2;

                            break;
                        case DetectorPolarity.BiPolar:
                            val -= 5000000;
                            break;
                    }

                    return val / coef / Scale;
                
                
                // FPD's quadratic uses 90.9496436499 / 100000, while TCD and CCD below use the
                // same factor over 1000000, so for equal input their quadratic result is one tenth
                // of FPD's.
                case AmplifierDetectors.FPD:
                    switch (type)
                    {
                        case (int)DetectorCorrection.Linear:
                            return source * 100 / 10.48575 / Scale;
                        case (int)DetectorCorrection.Quadratic:
                            return source * source * 90.9496436499 / 100000 / Scale;
                    }

                    break;
                case AmplifierDetectors.TCD:
                    switch (type)
                    {
                        case (int)DetectorCorrection.Linear:
                            return source * 100 / 10.48575 / Scale;
                        case (int)DetectorCorrection.Quadratic:
                            return source * source * 90.9496436499 / 1000000 / Scale;
                    }

                    break;
                case AmplifierDetectors.CCD:
                    switch (type)
                    {
                        case (int)DetectorCorrection.Linear:
                            return source * 100 / 10.48575 / Scale;
                        case (int)DetectorCorrection.Quadratic:
                            return source * source * 90.9496436499 / 1000000 / Scale;
                    }

                    break;
            }

            return source;
        }

        #endregion

        #region [ IConfigDevice ]

        /// <summary>
        /// Runs the config, detectors, ignition and additional-detectors maps toward the packets;
        /// method, state, identification and version maps are not run here.
        /// </summary>
        void IConfigDevice.TransferConfig()
        {
            _mapper[_configPacket].ToMember();
            _mapper[_detectorsPacket].ToMember();
            _mapper[_ignitionPacket].ToMember();
            _mapper[_additionalDetectorsPacket].ToMember();
        }

        #endregion

        #region [ По_умолчанию ] 

        /// <summary>
        /// Builds the key from the type name, the one-based Number and the property name, so FID
        /// number 2 with "Scale" gives "FID2Scale" and each detector's settings are kept apart.
        /// </summary>
        private string GetSettingName(string propertyName)
        {
            return $"{Id}{Number}{propertyName}";
        }

        #endregion

        /// <summary>
        /// Removes PacketUpdated from each of the eight packets passed in and MeasuredPacketUpdated
        /// from the measured packet, matching the subscriptions in CreatePackets; without it those
        /// packets keep this detector reachable and keep updating it.
        /// </summary>
        public void Dispose()
        {
            _configPacket.Updated-=PacketUpdated;
            _measuredPacket.Updated -= MeasuredPacketUpdated;
            _detectorsPacket.Updated -= PacketUpdated;
            _ignitionPacket.Updated -= PacketUpdated;
            _additionalDetectorsPacket.Updated -= PacketUpdated;
            _methodPacket.Updated -= PacketUpdated;
            _statePacket.Updated -= PacketUpdated;
            _ampSpecialInformationPacket.Updated -= PacketUpdated;
            _versionPacket.Updated -= PacketUpdated;
        }

        #region Implementation of IModeDevice<in byte>

        /// <summary>
        /// Runs only the method-packet maps, meaning Activity, and returns an empty array because
        /// this detector adds no packets of its own for a mode transfer.
        /// </summary>
        public IEnumerable<IPacket<byte>> TransferMode()
        {
            _mapper[_methodPacket].ToMember();
            return new IPacket<byte>[0];
        }

        #endregion

        /// <summary>
        /// Raised by the Start setter only when the start value actually changes.
        /// </summary>
        public event EventHandler StartChanged;
        protected virtual void RaiseStartChanged()
        {
            var handler = StartChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
