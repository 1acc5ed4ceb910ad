/*
 * Keeps a bindable model of one autosampler in step with the device packets that configure it and
 * report its state. The constructor creates one packet object per message kind and subscribes
 * PacketUpdated to each. For most of them it also registers in _mapper pairs of lambdas: one pair
 * reads and writes a model property, the other reads and writes a packet field, converting widths
 * and units on the way. When a packet raises Updated, its map group is applied with ToOwner.
 * Before TransferConfig and TransferMode hand out the setup packets, their groups are applied with
 * ToMember. The solvent and waste volumes A0 through W3 are fed by two packets and go out as ten
 * single-slot packets.
 */
using System;
using System.Collections.Concurrent;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Packets;
using System.Collections.Generic;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model;

/// <summary>
/// Implements naming, configuration and mode transfer for one autosampler. Every model property
/// stores into a plain backing field. Values move between model and packets through _mapper, except
/// for the ten solvent-slot packets that TransferMode builds straight from A0 through W3.
/// </summary>
public class Autosampler : NotifyPropertyChanged, INamedDevice, IConfigDevice, IModeDevice
{
    /// <summary>
    /// Stamped into the Autosampler field of the setup and status packets created in the
    /// constructor and of the ten solvent-slot packets built in TransferMode; Number is also
    /// derived from it.
    /// </summary>
    private readonly AutoSamplerNumber _autoSamplerNumber;
    private readonly AutosamplerType _autosamplerType;

    /// <summary>
    /// Packet instances are created once and kept for the object's life. The mapper keys its map
    /// groups by these exact instances, and PacketUpdated finds a group through the sender, so a
    /// different instance would reach neither the maps nor the handler.
    /// </summary>
    private readonly AsBasicSetupPacket _asBasicSetupPacket;
    private readonly AsSolventWastePacketFL1092T _solventWaste1092TPacket;
    private readonly AsSolventWastePacketFL1092C _solventWaste1092CPacket;
    private readonly AsMethodSetup23 _asMethodSetup23;
    private readonly AsMethodSetup24 _asMethodSetup24;
    private readonly AsMethodSetup25 _asMethodSetup25;
    private readonly AsMethodSetupPacket26 _asMethodSetup26;
    private readonly AsSequenceSetupPacket _sequenceSetupPacket;
    private readonly AsCalibrationPacket _calibrationPacket;
    private readonly AsStatusNotification _statusNotificationPacket;
    private readonly AsActionNotificationPacket _asActionNotificationPacket;
    /// <summary>
    /// Supplied by the caller rather than created here. It is subscribed and mapped like the
    /// others, but it is not among the packets that Packets yields.
    /// </summary>
    private readonly AsSequenceStatusNotificationPacket _sequenceStatusNotificationPacket;
    private readonly SolventWasteStatusNotificationPacket _solventWasteStatusNotificationPacket;
    private readonly AsGetConfigurationInformation _getConfigurationInformation;

    /// <summary>
    /// Each PropertyName constant spells the name of the property declared with it. Renaming a
    /// property without updating its constant makes the two disagree.
    /// </summary>
    public const string SyringeTypePropertyName = "SyringeType";
    private SyringeType _syringeType;
    public const string SamplingDepthPropertyName = "SamplingDepth";
    private int _samplingDepth;
    public const string InjectionDepthPropertyName = "InjectionDepth";
    private int _injectionDepth;
    public const string SolventDepthPropertyName = "SolventDepth";
    private double _solventDepth;
    public const string WasteDepthPropertyName = "WasteDepth";
    private double _wasteDepth;
    public const string SolventWasteNoPropertyName = "SolventWasteNo";
    private SolventWasteNo _solventWasteNo;
    public const string SolventWasteVolumePropertyName = "SolventWasteVolume";
    private double _solventWasteVolume;
    public const string MethodNumberPropertyName = "MethodNumber";
    private int _methodNumber;
    public const string SolventAPrewashesPropertyName = "SolventAPrewashes";
    private int _solventAPrewashes;
    public const string SolventAPostWashesPropertyName = "SolventAPostWashes";
    private int _solventAPostWashes;
    public const string SolventAWashVolumePropertyName = "SolventAWashVolume";
    private int _solventAWashVolume;
    public const string SolventBPreWashesPropertyName = "SolventBPreWashes";
    private int _solventBPreWashes;
    public const string SolventBPostWashesPropertyName = "SolventBPostWashes";
    private int _solventBPostWashes;
    public const string SolventBWashVolumePropertyName = "SolventBWashVolume";
    private int _solventBWashVolume;
    public const string SampleWashesPropertyName = "SampleWashes";
    private int _sampleWashes;
    public const string SampleWashVolumePropertyName = "SampleWashVolume";
    private int _sampleWashVolume;
    public const string PlungerTimesPropertyName = "PlungerTimes";
    private int _plungerTimes;
    public const string PlungerVolumePropertyName = "PlungerVolume";
    private int _plungerVolume;
    public const string ViscosityDelayTimePropertyName = "ViscosityDelayTime";
    private int _viscosityDelayTime;
    public const string PreInjectionDwellPropertyName = "PreInjectionDwell";
    private int _preInjectionDwell;
    public const string PostInjectionDwellPropertyName = "PostInjectionDwell";
    private int _postInjectionDwell;
    public const string InjectionModePropertyName = "InjectionMode";
    private InjectionMode _injectionMode;
    public const string AspirationSpeedPropertyName = "AspirationSpeed";
    private Speed _aspirationSpeed;
    public const string InjectionSpeedPropertyName = "InjectionSpeed";
    private Speed _injectionSpeed;
    public const string PlungerSpeedPropertyName = "PlungerSpeed";
    private Speed _plungerSpeed;
    public const string L2VolumePropertyName = "L2Volume";
    private double _l2Volume;
    public const string L3VolumePropertyName = "L3Volume";
    private double _l3Volume;
    public const string AirgapVolumePropertyName = "AirgapVolume";
    private double _airgapVolume;
    public const string L1AirgapVolumePropertyName = "L1AirgapVolume";
    private double _l1AirgapVolume;
    public const string L2AirgapVolumePropertyName = "L2AirgapVolume";
    private double _l2AirgapVolume;
    public const string L3AirgapVolumePropertyName = "L3AirgapVolume";
    private double _l3AirgapVolume;
    public const string MixingTimePropertyName = "MixingTime";
    private int _mixingTime;
    public const string HeatingTemperaturePropertyName = "HeatingTemperature";
    private int _heatingTemperature;
    public const string HeatingTimePropertyName = "HeatingTime";
    private int _heatingTime;
    public const string TotalNumberOfSequencePropertyName = "TotalNumberOfSequence";
    private int _totalNumberOfSequence;
    public const string CurrentSequenceNumberPropertyName = "CurrentSequenceNumber";
    private int _currentSequenceNumber;
    public const string FirstSamplePropertyName = "FirstSample";
    private int _firstSample;
    public const string LastSamplePropertyName = "LastSample";
    private int _lastSample;
    public const string NumberOfSamplePropertyName = "NumberOfSample";
    private int _numberOfSample;
    public const string SampleVolumePropertyName = "SampleVolume";
    private double _sampleVolume;
    public const string RunningStatusPropertyName = "RunningStatus";
    private AsRunningStatus _runningStatus;
    public const string AlarmStatusPropertyName = "AlarmStatus";
    private AsAlarmStatus _alarmStatus;
    public const string AlarmStatus150PropertyName = "AlarmStatus150";
    private AsAlarmStatus150 _alarmStatus150;
    public const string CurrentTemperaturePropertyName = "CurrentTemperature";
    private double _currentTemperature;
    public const string CurrentSampleNoPropertyName = "CurrentSampleNo";
    private int _currentSampleNo;
    public const string FinishSampleTimesPropertyName = "FinishSampleTimes";
    private int _finishSampleTimes;
    public const string ResidueSampleTimesPropertyName = "ResidueSampleTimes";
    private int _residueSampleTimes;
    public const string SequenceRunningStatusPropertyName = "SequenceRunningStatus";
    private SequenceRunningStatus _sequenceRunningStatus;
    public const string CurrentSequencePropertyName = "CurrentSequence";
    private int _currentSequence;
    public const string TotalSequenceNumberPropertyName = "TotalSequenceNumber";
    private int _totalSequenceNumber;
    public const string PrioritySequencePropertyName = "PrioritySequence";
    private int _prioritySequence;
    /// <summary>
    /// A0 through W3 hold one volume per solvent or waste slot and match the SolventWasteNo members
    /// of the same names used by the single-slot packet.
    /// </summary>
    public const string A0PropertyName = "A0";
    private double _a0;
    public const string A1PropertyName = "A1";
    private double _a1;
    public const string A2PropertyName = "A2";
    private double _a2;
    public const string B0PropertyName = "B0";
    private double _b0;
    public const string B1PropertyName = "B1";
    private double _b1;
    public const string B2PropertyName = "B2";
    private double _b2;
    public const string W0PropertyName = "W0";
    private double _w0;
    public const string W1PropertyName = "W1";
    private double _w1;
    public const string W2PropertyName = "W2";
    private double _w2;
    public const string W3PropertyName = "W3";
    private double _w3;

    /// <summary>
    /// Indexed by packet instance. Each indexer result collects the AddMap entries for that packet,
    /// and ToOwner or ToMember applies them as one group.
    /// </summary>
    private readonly PropertyMapper _mapper = new();

    /// <summary>
    /// Each AddMap receives, in order, a getter and a setter for the model property, then a getter
    /// and a setter for the packet field. The four lambdas share one value type, which is why
    /// several maps convert inside the lambdas themselves.
    /// </summary>
    public Autosampler(Instrument instrument, AutoSamplerNumber autoSamplerNumber, AutosamplerType autosamplerType, AsSequenceStatusNotificationPacket sequenceStatusNotificationPacket)
    {
        _autoSamplerNumber = autoSamplerNumber;
        _autosamplerType = autosamplerType;
        // Number is one-based. An AutoSamplerNumber whose underlying value is 0 gives Number 1,
        // and value 1 gives 2.
        Number = (int)autoSamplerNumber + 1;

        _asBasicSetupPacket = new AsBasicSetupPacket { Autosampler = autoSamplerNumber };
        _asBasicSetupPacket.Updated += PacketUpdated;
        // SyringeType passes through unchanged because the model and the packet share the enum
        // type.
        _mapper[_asBasicSetupPacket].AddMap(() => SyringeType, type => SyringeType = type,
            () => _asBasicSetupPacket.SyringeType, type => _asBasicSetupPacket.SyringeType = type);
        // The packet carries SamplingDepth as a byte while the model keeps a signed int, so both
        // directions go through sbyte. Model -5 becomes sbyte -5 and then byte 251; packet 251
        // becomes sbyte -5 and then int -5. Values outside -128 to 127 cannot survive the trip:
        // with overflow checking off, a model value of 200 reads back as -56.
        _mapper[_asBasicSetupPacket].AddMap(() => ToByte((sbyte) SamplingDepth), d => SamplingDepth = ToSByte(d),
            () => _asBasicSetupPacket.SamplingDepth, d => _asBasicSetupPacket.SamplingDepth = d);
        // The packet setter narrows InjectionDepth to byte, so only 0 to 255 round-trip. With
        // overflow checking off, 300 would be stored as 44.
        _mapper[_asBasicSetupPacket].AddMap(() => InjectionDepth, d => InjectionDepth = d,
            () => _asBasicSetupPacket.InjectionDepth, d => _asBasicSetupPacket.InjectionDepth = (byte) d);
        // SolventDepth travels in tenths. Model 12.5 is written as ushort 125, and packet 125
        // reads back as 12.5. The multiply-then-cast truncates, so 12.34 goes out as 123 and
        // returns as 12.3. Negative values and values above 6553.5 do not fit the ushort.
        _mapper[_asBasicSetupPacket].AddMap(() => SolventDepth, d => SolventDepth = d / 10, 
            () => _asBasicSetupPacket.SolventDepth, d => _asBasicSetupPacket.SolventDepth = (ushort) (d * 10));
        // WasteDepth uses the same tenths scaling as SolventDepth, with the same truncation and
        // range limits.
        _mapper[_asBasicSetupPacket].AddMap(() => WasteDepth, d => WasteDepth = d / 10, 
            () => _asBasicSetupPacket.WasteDepth, d => _asBasicSetupPacket.WasteDepth = (ushort) (d * 10));
        

        // The T-variant packet describes one slot at a time, named by its SolventWasteNo. Each
        // slot's packet-side getter returns the packet volume only when the packet names that
        // slot; otherwise it returns the model's current value. Any copy from packet to model
        // therefore changes at most the named slot. For example, a packet naming B1 with volume
        // 3.5 sets B1 to 3.5 and hands every other slot its own value back. The packet-side
        // setters discard their input, so ToMember writes nothing into this shared packet.
        _solventWaste1092TPacket = new AsSolventWastePacketFL1092T{Autosampler = autoSamplerNumber};
        _solventWaste1092TPacket.Updated += PacketUpdated;
        // A0 is the first of ten entries that differ only in the slot they compare against and the
        // property they feed.
        _mapper[_solventWaste1092TPacket].AddMap(() => A0, d => A0 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.A0 ? _solventWaste1092TPacket.SolventWasteVolume : A0, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => A1, d => A1 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.A1 ? _solventWaste1092TPacket.SolventWasteVolume : A1, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => A2, d => A2 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.A2 ? _solventWaste1092TPacket.SolventWasteVolume : A2, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => B0, d => B0 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.B0 ? _solventWaste1092TPacket.SolventWasteVolume : B0, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => B1, d => B1 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.B1 ? _solventWaste1092TPacket.SolventWasteVolume : B1, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => B2, d => B2 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.B2 ? _solventWaste1092TPacket.SolventWasteVolume : B2, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => W0, d => W0 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.W0 ? _solventWaste1092TPacket.SolventWasteVolume : W0, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => W1, d => W1 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.W1 ? _solventWaste1092TPacket.SolventWasteVolume : W1, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => W2, d => W2 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.W2 ? _solventWaste1092TPacket.SolventWasteVolume : W2, d => {});
        _mapper[_solventWaste1092TPacket].AddMap(() => W3, d => W3 = d, 
            () => _solventWaste1092TPacket.SolventWasteNo == SolventWasteNo.W3 ? _solventWaste1092TPacket.SolventWasteVolume : W3, d => {});

        _solventWaste1092CPacket = new AsSolventWastePacketFL1092C();
        _solventWaste1092CPacket.Updated += PacketUpdated;

        // Every integer field of this packet is narrowed to byte by its packet setter, so only 0
        // to 255 round-trip. With overflow checking off, a PlungerVolume of 260 would go out as 4.
        _asMethodSetup23 = new AsMethodSetup23 {Autosampler = autoSamplerNumber};
        _asMethodSetup23.Updated += PacketUpdated;
        _mapper[_asMethodSetup23].AddMap(() => MethodNumber, i => MethodNumber = i, () => _asMethodSetup23.MethodNumber, i => _asMethodSetup23.MethodNumber = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventAPrewashes, i => SolventAPrewashes = i, () => _asMethodSetup23.SolventAPrewashes, i => _asMethodSetup23.SolventAPrewashes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventAPostWashes, i => SolventAPostWashes = i, () => _asMethodSetup23.SolventAPostwashes, i => _asMethodSetup23.SolventAPostwashes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventAWashVolume, i => SolventAWashVolume = i, () => _asMethodSetup23.SolventAWashVolume, i => _asMethodSetup23.SolventAWashVolume = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventBPreWashes, i => SolventBPreWashes = i, () => _asMethodSetup23.SolventBPrewashes, i => _asMethodSetup23.SolventBPrewashes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventBPostWashes, i => SolventBPostWashes = i, () => _asMethodSetup23.SolventBPostwashes, i => _asMethodSetup23.SolventBPostwashes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SolventBWashVolume, i => SolventBWashVolume = i, () => _asMethodSetup23.SolventBWashVolume, i => _asMethodSetup23.SolventBWashVolume = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SampleWashes, i => SampleWashes = i, () => _asMethodSetup23.SampleWashes, i => _asMethodSetup23.SampleWashes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => SampleWashVolume, i => SampleWashVolume = i, () => _asMethodSetup23.SampleWashVolume, i => _asMethodSetup23.SampleWashVolume = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => PlungerTimes, i => PlungerTimes = i, () => _asMethodSetup23.PlungerTimes, i => _asMethodSetup23.PlungerTimes = (byte)i);
        _mapper[_asMethodSetup23].AddMap(() => PlungerVolume, i => PlungerVolume = i, () => _asMethodSetup23.PlungerVolume, i => _asMethodSetup23.PlungerVolume = (byte)i);

        // InjectionMode and the three Speed values share enum types with the packet and pass
        // straight through. The integer timings are narrowed to byte, and L2Volume and L3Volume
        // are assigned without a cast. AspirationSpeed pairs with the packet field named
        // AspiratingSpeed.
        _asMethodSetup24 = new AsMethodSetup24 {Autosampler = autoSamplerNumber};
        _asMethodSetup24.Updated += PacketUpdated;
        _mapper[_asMethodSetup24].AddMap(() => ViscosityDelayTime, i => ViscosityDelayTime = i, () => _asMethodSetup24.ViscosityDelayTime, i => _asMethodSetup24.ViscosityDelayTime = (byte)i);
        _mapper[_asMethodSetup24].AddMap(() => PreInjectionDwell, i => PreInjectionDwell = i, () => _asMethodSetup24.PreInjectionDwell, i => _asMethodSetup24.PreInjectionDwell = (byte)i);
        _mapper[_asMethodSetup24].AddMap(() => PostInjectionDwell, i => PostInjectionDwell = i, () => _asMethodSetup24.PostInjectionDwell, i => _asMethodSetup24.PostInjectionDwell = (byte)i);
        _mapper[_asMethodSetup24].AddMap(() => InjectionMode, i => InjectionMode = i, () => _asMethodSetup24.InjectionMode, i => _asMethodSetup24.InjectionMode = i);
        _mapper[_asMethodSetup24].AddMap(() => AspirationSpeed, i => AspirationSpeed = i, () => _asMethodSetup24.AspiratingSpeed, i => _asMethodSetup24.AspiratingSpeed = i);
        _mapper[_asMethodSetup24].AddMap(() => InjectionSpeed, i => InjectionSpeed = i, () => _asMethodSetup24.InjectionSpeed, i => _asMethodSetup24.InjectionSpeed = i);
        _mapper[_asMethodSetup24].AddMap(() => PlungerSpeed, i => PlungerSpeed = i, () => _asMethodSetup24.PlungerSpeed, i => _asMethodSetup24.PlungerSpeed = i);
        _mapper[_asMethodSetup24].AddMap(() => L2Volume, i => L2Volume = i, () => _asMethodSetup24.L2Volume, i => _asMethodSetup24.L2Volume = i);
        _mapper[_asMethodSetup24].AddMap(() => L3Volume, i => L3Volume = i, () => _asMethodSetup24.L3Volume, i => _asMethodSetup24.L3Volume = i);

        // The four airgap volumes are assigned in both directions without any conversion.
        _asMethodSetup25 = new AsMethodSetup25 {Autosampler = autoSamplerNumber};
        _asMethodSetup25.Updated += PacketUpdated;
        _mapper[_asMethodSetup25].AddMap(() => AirgapVolume, i => AirgapVolume = i, () => _asMethodSetup25.AirgapVolume, i => _asMethodSetup25.AirgapVolume = i);
        _mapper[_asMethodSetup25].AddMap(() => L1AirgapVolume, i => L1AirgapVolume = i, () => _asMethodSetup25.L1AirgapVolume, i => _asMethodSetup25.L1AirgapVolume = i);
        _mapper[_asMethodSetup25].AddMap(() => L2AirgapVolume, i => L2AirgapVolume = i, () => _asMethodSetup25.L2AirgapVolume, i => _asMethodSetup25.L2AirgapVolume = i);
        _mapper[_asMethodSetup25].AddMap(() => L3AirgapVolume, i => L3AirgapVolume = i, () => _asMethodSetup25.L3AirgapVolume, i => _asMethodSetup25.L3AirgapVolume = i);

        // MixingTime, HeatingTemperature and HeatingTime are narrowed to byte on the way into the
        // packet.
        _asMethodSetup26 = new AsMethodSetupPacket26 { Autosampler = autoSamplerNumber };
        _asMethodSetup26.Updated += PacketUpdated;
        _mapper[_asMethodSetup26].AddMap(() => MixingTime, i => MixingTime = i, () => _asMethodSetup26.MixingTime, i => _asMethodSetup26.MixingTime = (byte)i);
        _mapper[_asMethodSetup26].AddMap(() => HeatingTemperature, i => HeatingTemperature = i, () => _asMethodSetup26.HeatingTemperature, i => _asMethodSetup26.HeatingTemperature = (byte)i);
        _mapper[_asMethodSetup26].AddMap(() => HeatingTime, i => HeatingTime = i, () => _asMethodSetup26.HeatingTime, i => _asMethodSetup26.HeatingTime = (byte)i);

        // Maps CurrentSequenceNumber to the packet field spelled CurrentSequencNumber and narrows
        // every count and sample index to byte. SampleVolume passes without a cast.
        _sequenceSetupPacket = new AsSequenceSetupPacket{Autosampler = autoSamplerNumber};
        _sequenceSetupPacket.Updated += PacketUpdated;
        _mapper[_sequenceSetupPacket].AddMap(() => TotalNumberOfSequence, i => TotalNumberOfSequence = i, () => _sequenceSetupPacket.TotalNumberOfSequence, i => _sequenceSetupPacket.TotalNumberOfSequence = (byte)i);
        _mapper[_sequenceSetupPacket].AddMap(() => CurrentSequenceNumber, i => CurrentSequenceNumber = i, () => _sequenceSetupPacket.CurrentSequencNumber, i => _sequenceSetupPacket.CurrentSequencNumber = (byte)i);
        _mapper[_sequenceSetupPacket].AddMap(() => FirstSample, i => FirstSample = i, () => _sequenceSetupPacket.FirstSample, i => _sequenceSetupPacket.FirstSample = (byte)i);
        _mapper[_sequenceSetupPacket].AddMap(() => LastSample, i => LastSample = i, () => _sequenceSetupPacket.LastSample, i => _sequenceSetupPacket.LastSample = (byte)i);
        _mapper[_sequenceSetupPacket].AddMap(() => NumberOfSample, i => NumberOfSample = i, () => _sequenceSetupPacket.NumberOfSample, i => _sequenceSetupPacket.NumberOfSample = (byte)i);
        _mapper[_sequenceSetupPacket].AddMap(() => SampleVolume, i => SampleVolume = i, () => _sequenceSetupPacket.SampleVolume, i => _sequenceSetupPacket.SampleVolume = i);
        
        _calibrationPacket = new AsCalibrationPacket();
        _calibrationPacket.Updated += PacketUpdated;
        
        // Feeds the measured properties. Its packet-side setters exist too, and they narrow the
        // counters and CurrentTemperature to byte, so 36.7 would be written as 36. TransferConfig
        // and TransferMode never apply ToMember to this packet.
        _statusNotificationPacket = new AsStatusNotification {Autosampler = autoSamplerNumber};
        _statusNotificationPacket.Updated += PacketUpdated;
        _mapper[_statusNotificationPacket].AddMap(() => RunningStatus, i => RunningStatus = i, () => _statusNotificationPacket.RunningStatus, i => _statusNotificationPacket.RunningStatus = i);
        _mapper[_statusNotificationPacket].AddMap(() => AlarmStatus, i => AlarmStatus = i, () => _statusNotificationPacket.AlarmStatus, i => _statusNotificationPacket.AlarmStatus = i);
        _mapper[_statusNotificationPacket].AddMap(() => AlarmStatus150, i => AlarmStatus150 = i, () => _statusNotificationPacket.AlarmStatus150, i => _statusNotificationPacket.AlarmStatus150 = i);
        _mapper[_statusNotificationPacket].AddMap(() => CurrentSampleNo, i => CurrentSampleNo = i, () => _statusNotificationPacket.CurrentSampleNo, i => _statusNotificationPacket.CurrentSampleNo = (byte)i);
        _mapper[_statusNotificationPacket].AddMap(() => FinishSampleTimes, i => FinishSampleTimes = i, () => _statusNotificationPacket.FinishSampleTimes, i => _statusNotificationPacket.FinishSampleTimes = (byte)i);
        _mapper[_statusNotificationPacket].AddMap(() => ResidueSampleTimes, i => ResidueSampleTimes = i, () => _statusNotificationPacket.ResidueSampleTimes, i => _statusNotificationPacket.ResidueSampleTimes = (byte)i);
        _mapper[_statusNotificationPacket].AddMap(() => CurrentTemperature, i => CurrentTemperature = i, () => _statusNotificationPacket.CurrentTemperature, i => _statusNotificationPacket.CurrentTemperature = (byte)i);

        _asActionNotificationPacket = new AsActionNotificationPacket {AutoSampler = autoSamplerNumber};
        _asActionNotificationPacket.Updated += PacketUpdated;

        // Because this instance comes from the caller, the handler and maps registered here attach
        // to an object this class does not create.
        _sequenceStatusNotificationPacket = sequenceStatusNotificationPacket;
        _sequenceStatusNotificationPacket.Updated += PacketUpdated;
        _mapper[_sequenceStatusNotificationPacket].AddMap(() => SequenceRunningStatus, i => SequenceRunningStatus = i, () => _sequenceStatusNotificationPacket.RunningStatus, i => _sequenceStatusNotificationPacket.RunningStatus = i);
        _mapper[_sequenceStatusNotificationPacket].AddMap(() => CurrentSequence, i => CurrentSequence = i, () => _sequenceStatusNotificationPacket.CurrentSequence, i => _sequenceStatusNotificationPacket.CurrentSequence = (byte)i);


        // A second source for A0 through W3. This notification carries all ten slots at once, so
        // its packet-side getters read them directly. As with the single-slot packet, the
        // packet-side setters discard their input, so the mapper never writes these volumes into
        // this packet.
        _solventWasteStatusNotificationPacket = new SolventWasteStatusNotificationPacket();
        _solventWasteStatusNotificationPacket.Updated += PacketUpdated;
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => A0, d => A0 = d, () => _solventWasteStatusNotificationPacket.A0, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => A1, d => A1 = d, () => _solventWasteStatusNotificationPacket.A1, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => A2, d => A2 = d, () => _solventWasteStatusNotificationPacket.A2, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => B0, d => B0 = d, () => _solventWasteStatusNotificationPacket.B0, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => B1, d => B1 = d, () => _solventWasteStatusNotificationPacket.B1, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => B2, d => B2 = d, () => _solventWasteStatusNotificationPacket.B2, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => W0, d => W0 = d, () => _solventWasteStatusNotificationPacket.W0, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => W1, d => W1 = d, () => _solventWasteStatusNotificationPacket.W1, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => W2, d => W2 = d, () => _solventWasteStatusNotificationPacket.W2, d => {});
        _mapper[_solventWasteStatusNotificationPacket].AddMap(() => W3, d => W3 = d, () => _solventWasteStatusNotificationPacket.W3, d => {});

        _getConfigurationInformation = new AsGetConfigurationInformation();
        _getConfigurationInformation.Updated += PacketUpdated;

        // Built last, after every packet and map above is in place. The instrument argument is
        // used only here.
        FlatParams = new FlatParams(this, instrument);
    }

    /// <summary>
    /// ToSByte and ToByte reinterpret the same eight bits as signed or unsigned, so byte 255 pairs
    /// with sbyte -1. They let the SamplingDepth map keep byte as the single value type for both
    /// lambda pairs.
    /// </summary>
    private sbyte ToSByte(byte source) => (sbyte) source;

    private byte ToByte(sbyte source) => (byte) source;

    /// <summary>
    /// Shared Updated handler for every subscribed packet. It uses the sender as the mapper key, so
    /// it finds maps only for the exact instances subscribed in the constructor. It applies that
    /// packet's group with ToOwner, the opposite direction to the ToMember calls made before
    /// sending.
    /// </summary>
    private void PacketUpdated(object sender, EventArgs e)
    {
        _mapper[sender].ToOwner();
    }

    public void Dispose()
    {
        _asBasicSetupPacket.Updated -= PacketUpdated;
    }
    
    /// <summary>
    /// Yields the packets this autosampler creates, lazily and in a fixed order on each
    /// enumeration. The caller-supplied sequence status packet and the ten fresh solvent-slot
    /// packets from TransferMode are not part of it.
    /// </summary>
    public IEnumerable<IPacket> Packets
    {
        get
        {
            // Anything walking these packets sees the basic setup first and the configuration
            // information packet last.
            yield return _asBasicSetupPacket;
            yield return _solventWaste1092TPacket;
            yield return _solventWaste1092CPacket;
            yield return _asMethodSetup23;
            yield return _asMethodSetup24;
            yield return _asMethodSetup25;
            yield return _asMethodSetup26;
            yield return _sequenceSetupPacket;
            yield return _calibrationPacket;
            yield return _statusNotificationPacket;
            yield return _asActionNotificationPacket;
            yield return _solventWasteStatusNotificationPacket;
            yield return _getConfigurationInformation;
        }
    }

    public FlatParams FlatParams { get; private set; }

    public IEnumerable<IDevicePart> DeviceParts { get; private set; }

    /// <summary>
    /// Readiness depends on no state here; the property returns true in every case.
    /// </summary>
    public bool IsReady => true;

    /// <summary>
    /// Because this is an iterator, ToMember on the basic setup group runs only when the caller
    /// starts enumerating, not when the method is called. A caller that never enumerates copies
    /// nothing into the packet and receives nothing to send.
    /// </summary>
    public IEnumerable<IPacket> TransferConfig()
    {
        _mapper[_asBasicSetupPacket].ToMember();
        yield return _asBasicSetupPacket;
    }

    /// <summary>
    /// All five ToMember calls run together at the first MoveNext, before any packet is yielded, so
    /// the setup packets reflect the model as it was at that moment. The solvent slots are read one
    /// at a time as each new packet is yielded, so a change to A0 through W3 during enumeration
    /// shows up in the packets not yet produced.
    /// </summary>
    public IEnumerable<IPacket> TransferMode()
    {
        _mapper[_asMethodSetup23].ToMember();
        _mapper[_asMethodSetup24].ToMember();
        _mapper[_asMethodSetup25].ToMember();
        _mapper[_asMethodSetup26].ToMember();
        _mapper[_sequenceSetupPacket].ToMember();

        // The method setup packets and the sequence setup leave before any solvent slot.
        yield return _asMethodSetup23;
        yield return _asMethodSetup24;
        yield return _asMethodSetup25;
        yield return _asMethodSetup26;
        yield return _sequenceSetupPacket;
        // A fresh single-slot packet is built for each of the ten slots, because the shared
        // T-variant packet names one slot at a time and its mapper setters discard values. These
        // instances have no Updated handler attached.
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.A0, SolventWasteVolume = A0};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.A1, SolventWasteVolume = A1};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.A2, SolventWasteVolume = A2};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.B0, SolventWasteVolume = B0};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.B1, SolventWasteVolume = B1};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.B2, SolventWasteVolume = B2};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.W0, SolventWasteVolume = W0};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.W1, SolventWasteVolume = W1};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.W2, SolventWasteVolume = W2};
        yield return new AsSolventWastePacketFL1092T {Autosampler = _autoSamplerNumber, SolventWasteNo = SolventWasteNo.W3, SolventWasteVolume = W3};
    }

    /// <summary>
    /// Id is the same constant for every instance. Number, set once in the constructor, is the
    /// per-instance part of the naming shown here.
    /// </summary>
    public string Id => "AS";
    public int Number { get; private set; }

     /// <summary>
     /// Each assigned parameter from here to SampleVolume holds one setup value. The setters store
     /// through the base class's SetProperty and never touch packets. A mapped value reaches its
     /// packet only when TransferConfig or TransferMode runs ToMember.
     /// </summary>
     [AssignedParameter]
    public SyringeType SyringeType
    {
        get => _syringeType;
        set => SetProperty(ref _syringeType, value);
    }

        
    /// <summary>
    /// SamplingDepth may be negative; the sbyte round trip in the constructor limits it to -128 to
    /// 127.
    /// </summary>
    [AssignedParameter]
    public int SamplingDepth
    {
        get => _samplingDepth;
        set => SetProperty(ref _samplingDepth, value);
    }

        
    [AssignedParameter]
    public int InjectionDepth
    {
        get => _injectionDepth;
        set => SetProperty(ref _injectionDepth, value);
    }

        
    /// <summary>
    /// SolventDepth and WasteDepth keep one significant decimal digit; finer digits are lost when
    /// they are scaled to tenths for the packet.
    /// </summary>
    [AssignedParameter]
    public double SolventDepth
    {
        get => _solventDepth;
        set => SetProperty(ref _solventDepth, value);
    }

        
    [AssignedParameter]
    public double WasteDepth
    {
        get => _wasteDepth;
        set => SetProperty(ref _wasteDepth, value);
    }

        
    [AssignedParameter]
    public SolventWasteNo SolventWasteNo
    {
        get => _solventWasteNo;
        set => SetProperty(ref _solventWasteNo, value);
    }

        
    [AssignedParameter]
    public double SolventWasteVolume
    {
        get => _solventWasteVolume;
        set => SetProperty(ref _solventWasteVolume, value);
    }

        
    /// <summary>
    /// MethodNumber through PlungerVolume mirror the fields of the first method setup packet, and
    /// each must fit in a byte to reach it unchanged.
    /// </summary>
    [AssignedParameter]
    public int MethodNumber
    {
        get => _methodNumber;
        set => SetProperty(ref _methodNumber, value);
    }

        
    [AssignedParameter]
    public int SolventAPrewashes
    {
        get => _solventAPrewashes;
        set => SetProperty(ref _solventAPrewashes, value);
    }

        
    [AssignedParameter]
    public int SolventAPostWashes
    {
        get => _solventAPostWashes;
        set => SetProperty(ref _solventAPostWashes, value);
    }

        
    [AssignedParameter]
    public int SolventAWashVolume
    {
        get => _solventAWashVolume;
        set => SetProperty(ref _solventAWashVolume, value);
    }

        
    [AssignedParameter]
    public int SolventBPreWashes
    {
        get => _solventBPreWashes;
        set => SetProperty(ref _solventBPreWashes, value);
    }

        
    [AssignedParameter]
    public int SolventBPostWashes
    {
        get => _solventBPostWashes;
        set => SetProperty(ref _solventBPostWashes, value);
    }

        
    [AssignedParameter]
    public int SolventBWashVolume
    {
        get => _solventBWashVolume;
        set => SetProperty(ref _solventBWashVolume, value);
    }

        
    [AssignedParameter]
    public int SampleWashes
    {
        get => _sampleWashes;
        set => SetProperty(ref _sampleWashes, value);
    }

        
    [AssignedParameter]
    public int SampleWashVolume
    {
        get => _sampleWashVolume;
        set => SetProperty(ref _sampleWashVolume, value);
    }

        
    [AssignedParameter]
    public int PlungerTimes
    {
        get => _plungerTimes;
        set => SetProperty(ref _plungerTimes, value);
    }

        
    [AssignedParameter]
    public int PlungerVolume
    {
        get => _plungerVolume;
        set => SetProperty(ref _plungerVolume, value);
    }

        
    /// <summary>
    /// ViscosityDelayTime, PreInjectionDwell and PostInjectionDwell are byte-limited on the way
    /// into the second method packet. The enum and Speed values that follow are sent as they are.
    /// </summary>
    [AssignedParameter]
    public int ViscosityDelayTime
    {
        get => _viscosityDelayTime;
        set => SetProperty(ref _viscosityDelayTime, value);
    }

        
    [AssignedParameter]
    public int PreInjectionDwell
    {
        get => _preInjectionDwell;
        set => SetProperty(ref _preInjectionDwell, value);
    }

        
    [AssignedParameter]
    public int PostInjectionDwell
    {
        get => _postInjectionDwell;
        set => SetProperty(ref _postInjectionDwell, value);
    }

        
    [AssignedParameter]
    public InjectionMode InjectionMode
    {
        get => _injectionMode;
        set => SetProperty(ref _injectionMode, value);
    }

        
    [AssignedParameter]
    public Speed AspirationSpeed
    {
        get => _aspirationSpeed;
        set => SetProperty(ref _aspirationSpeed, value);
    }

        
    [AssignedParameter]
    public Speed InjectionSpeed
    {
        get => _injectionSpeed;
        set => SetProperty(ref _injectionSpeed, value);
    }

        
    [AssignedParameter]
    public Speed PlungerSpeed
    {
        get => _plungerSpeed;
        set => SetProperty(ref _plungerSpeed, value);
    }

        
    /// <summary>
    /// L2Volume and L3Volume, like the airgap volumes below, reach their packets without a cast, so
    /// only the packet field types limit them.
    /// </summary>
    [AssignedParameter]
    public double L2Volume
    {
        get => _l2Volume;
        set => SetProperty(ref _l2Volume, value);
    }

        
    [AssignedParameter]
    public double L3Volume
    {
        get => _l3Volume;
        set => SetProperty(ref _l3Volume, value);
    }

        
    [AssignedParameter]
    public double AirgapVolume
    {
        get => _airgapVolume;
        set => SetProperty(ref _airgapVolume, value);
    }

        
    [AssignedParameter]
    public double L1AirgapVolume
    {
        get => _l1AirgapVolume;
        set => SetProperty(ref _l1AirgapVolume, value);
    }

        
    [AssignedParameter]
    public double L2AirgapVolume
    {
        get => _l2AirgapVolume;
        set => SetProperty(ref _l2AirgapVolume, value);
    }

        
    [AssignedParameter]
    public double L3AirgapVolume
    {
        get => _l3AirgapVolume;
        set => SetProperty(ref _l3AirgapVolume, value);
    }

        
    /// <summary>
    /// MixingTime, HeatingTemperature and HeatingTime go into the fourth method packet as bytes.
    /// </summary>
    [AssignedParameter]
    public int MixingTime
    {
        get => _mixingTime;
        set => SetProperty(ref _mixingTime, value);
    }

        
    [AssignedParameter]
    public int HeatingTemperature
    {
        get => _heatingTemperature;
        set => SetProperty(ref _heatingTemperature, value);
    }

        
    [AssignedParameter]
    public int HeatingTime
    {
        get => _heatingTime;
        set => SetProperty(ref _heatingTime, value);
    }

        
    /// <summary>
    /// Sequence setup values are sent by TransferMode together with the method packets.
    /// CurrentSequenceNumber is separate from the measured CurrentSequence further down, which
    /// comes from the sequence status packet.
    /// </summary>
    [AssignedParameter]
    public int TotalNumberOfSequence
    {
        get => _totalNumberOfSequence;
        set => SetProperty(ref _totalNumberOfSequence, value);
    }

        
    [AssignedParameter]
    public int CurrentSequenceNumber
    {
        get => _currentSequenceNumber;
        set => SetProperty(ref _currentSequenceNumber, value);
    }

        
    [AssignedParameter]
    public int FirstSample
    {
        get => _firstSample;
        set => SetProperty(ref _firstSample, value);
    }

        
    [AssignedParameter]
    public int LastSample
    {
        get => _lastSample;
        set => SetProperty(ref _lastSample, value);
    }

        
    [AssignedParameter]
    public int NumberOfSample
    {
        get => _numberOfSample;
        set => SetProperty(ref _numberOfSample, value);
    }

        
    [AssignedParameter]
    public double SampleVolume
    {
        get => _sampleVolume;
        set => SetProperty(ref _sampleVolume, value);
    }

        
    /// <summary>
    /// Measured parameters from here on are filled by PacketUpdated from notification packets;
    /// neither transfer method copies them into a packet.
    /// </summary>
    [MeasuredParameter]
    public AsRunningStatus RunningStatus
    {
        get => _runningStatus;
        set => SetProperty(ref _runningStatus, value);
    }

        
    [MeasuredParameter]
    public AsAlarmStatus AlarmStatus
    {
        get => _alarmStatus;
        set => SetProperty(ref _alarmStatus, value);
    }

        
    [MeasuredParameter]
    public AsAlarmStatus150 AlarmStatus150
    {
        get => _alarmStatus150;
        set => SetProperty(ref _alarmStatus150, value);
    }

        
    /// <summary>
    /// CurrentTemperature is a double on the model side, but the status packet's setter takes a
    /// byte, so only whole values from 0 to 255 would survive a write into the packet.
    /// </summary>
    [MeasuredParameter]
    public double CurrentTemperature
    {
        get => _currentTemperature;
        set => SetProperty(ref _currentTemperature, value);
    }

        
    [MeasuredParameter]
    public int CurrentSampleNo
    {
        get => _currentSampleNo;
        set => SetProperty(ref _currentSampleNo, value);
    }

        
    [MeasuredParameter]
    public int FinishSampleTimes
    {
        get => _finishSampleTimes;
        set => SetProperty(ref _finishSampleTimes, value);
    }

        
    [MeasuredParameter]
    public int ResidueSampleTimes
    {
        get => _residueSampleTimes;
        set => SetProperty(ref _residueSampleTimes, value);
    }

        
    /// <summary>
    /// SequenceRunningStatus and CurrentSequence come from the caller-supplied sequence status
    /// packet rather than from the status notification.
    /// </summary>
    [MeasuredParameter]
    public SequenceRunningStatus SequenceRunningStatus
    {
        get => _sequenceRunningStatus;
        set => SetProperty(ref _sequenceRunningStatus, value);
    }

        
    [MeasuredParameter]
    public int CurrentSequence
    {
        get => _currentSequence;
        set => SetProperty(ref _currentSequence, value);
    }

        
    [MeasuredParameter]
    public int TotalSequenceNumber
    {
        get => _totalSequenceNumber;
        set => SetProperty(ref _totalSequenceNumber, value);
    }

        
    [MeasuredParameter]
    public int PrioritySequence
    {
        get => _prioritySequence;
        set => SetProperty(ref _prioritySequence, value);
    }

    /// <summary>
    /// A0 through W3 carry no parameter attribute. Each is written by the single-slot packet, but
    /// only when it names that slot, and by the full solvent and waste notification. TransferMode
    /// reads each one when it builds the outgoing packets.
    /// </summary>
    public double A0
    {
        get => _a0;
        set => SetProperty(ref _a0, value);
    }

    public double A1
    {
        get => _a1;
        set => SetProperty(ref _a1, value);
    }

    public double A2
    {
        get => _a2;
        set => SetProperty(ref _a2, value);
    }

    public double B0
    {
        get => _b0;
        set => SetProperty(ref _b0, value);
    }

    public double B1
    {
        get => _b1;
        set => SetProperty(ref _b1, value);
    }

    public double B2
    {
        get => _b2;
        set => SetProperty(ref _b2, value);
    }

    /// <summary>
    /// W0 to W3 form four slots while A and B have three each, which together give the ten packets
    /// TransferMode emits.
    /// </summary>
    public double W0
    {
        get => _w0;
        set => SetProperty(ref _w0, value);
    }

    public double W1
    {
        get => _w1;
        set => SetProperty(ref _w1, value);
    }

    public double W2
    {
        get => _w2;
        set => SetProperty(ref _w2, value);
    }

    /// <summary>
    /// W3 is the last slot TransferMode sends. Adding a slot means updating the single-slot map,
    /// the notification map and the TransferMode list together.
    /// </summary>
    public double W3
    {
        get => _w3;
        set => SetProperty(ref _w3, value);
    }
}
