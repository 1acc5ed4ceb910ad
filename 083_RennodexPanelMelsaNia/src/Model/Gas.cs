/*
 * Models one gas channel of the instrument as a bindable object and keeps it in step with the
 * device packets for that channel. The constructor creates only the packets that the given channel
 * identifiers call for. For each packet it registers pairs of model and packet accessors in a
 * PropertyMapper. When a packet raises Updated, PacketUpdated hands it to the mapper's ToOwner,
 * except the pressure-program packet, which UpdateProgram folds into the flat Iso step list. In
 * the other direction, TransferMode, TransferConfig and Cooling call ToMember on packets before
 * yielding them. GetProgramPackets turns Iso back into one program packet per step; packets carry
 * pressures in kPa, while the model shows them in PressureUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.MelsaNia.Model
{
    /// <summary>
    /// Inherits from NotifyPropertyChanged, which the setters rely on for SetProperty and
    /// RaisePropertyChanged; the parameter attributes and their aliases label each property as
    /// assigned, measured, controlled, allowable or warning.
    /// </summary>
    class Gas : NotifyPropertyChanged, IDevicePart, IModeDevice, IConfigDevice
    {
        /// <summary>
        /// Created only when the constructor's gasChannelEx is not Main; TransferMode,
        /// TransferConfig and Cooling map model values into it and yield it.
        /// </summary>
        private readonly GasWorkingPatternPacket _gasWorkingPatternPacket;
        /// <summary>
        /// Created only when gasChannel is not its default value; carries the split, split ratio,
        /// septum purge settings and channel number.
        /// </summary>
        private readonly WorkingModeExtendPacket _workingModeExtendPacket;
        /// <summary>
        /// Exists under the same condition as the extend packet; no maps are registered for it, so
        /// PacketUpdated sends its updates to UpdateProgram instead of the mapper.
        /// </summary>
        private readonly GasPressureProgramSetupPacket _pressureProgramSetupPacket;
        /// <summary>
        /// The three status packets exist only for a non-Main gasChannelEx; their Updated events
        /// refresh the measured, controlled and status properties below.
        /// </summary>
        private readonly GasStatusNotificationPacket _gasStatusNotificationPacket;
        private readonly GasStatusNotificationPacket1 _gasStatusNotificationPacket1;
        private readonly GasStatusNotificationPacket2 _gasStatusNotificationPacket2;
        /// <summary>
        /// Set from the constructor argument and also mapped to the extend packet's ChannelNo byte,
        /// so an update of that packet can rewrite it.
        /// </summary>
        [MeasuredParameter]
        public GasChannel GasChannel
        {
            get => _gasChannel;
            set => SetProperty(ref _gasChannel, value);
        }
        [MeasuredParameter]
        public GasChannel3 GasChannel3
        {
            get => _gasChannel3;
            set => SetProperty(ref _gasChannel3, value);
        }
        public PressureUnits PressureUnit
        {
            get => _pressureUnit;
            set
            {
                // The old unit must be read before SetProperty overwrites the field, because the
                // conversion below needs both units; with Iso = [t0, h0, r1, t1, h1, r2], only t0
                // and t1 at indexes 0 and 3 are converted.
                var oldUnit = _pressureUnit;
                SetProperty(ref _pressureUnit, value);
                // Changing the unit converts every target pressure slot in Iso to the new unit,
                // which only applies in Pressure mode.
                if (GasMode == GasMode.Pressure && oldUnit != value)
                    Iso = Iso.Select((v, i) => i % 3 == 0 ? UnitsConverter.Convert(v, oldUnit, value) : v).ToList();
            }
        }

        /// <summary>
        /// Picks which inlet column the status packet's selector reads from instrument information,
        /// and is itself mapped back from the status packet's GasChannel.
        /// </summary>
        [MeasuredParameter]
        public GasChannelEx GasChannelEx
        {
            get => _gasChannelEx;
            set => SetProperty(ref _gasChannelEx, value);
        }

        /// <summary>
        /// Holds one group of maps per packet, looked up by the packet instance; PacketUpdated
        /// finds the group by sender, so a map must be registered under the same object that raises
        /// Updated.
        /// </summary>
        readonly PropertyMapper _mapper = new PropertyMapper();
        /// <summary>
        /// Read through the status packet's column selector each time it runs, so its inlet column
        /// values are taken at call time rather than at construction.
        /// </summary>
        private readonly InstrumentInformationPacket _instrumentInformationPacket;
        /// <summary>
        /// Apart from Iso, which travels in program packets, the assigned settings from UseProgram
        /// to PFS map to the working-pattern packet, and Split to SeptumPurgeFlow map to the extend
        /// packet.
        /// </summary>
        [AssignedParameter(Alias = "GasUseProgram")]
        public bool UseProgram
        {
            get => _useProgram;
            set => SetProperty(ref _useProgram, value);
        }

        /// <summary>
        /// Flat program list in groups of three: index 3n is the target of step n, 3n+1 its hold
        /// time and 3n+2 the rate leading into step n+1. UpdateProgram, GetProgramPackets, Cooling
        /// and the PressureUnit setter all depend on this layout; targets are held in PressureUnit
        /// when GasMode is Pressure.
        /// </summary>
        [AssignedParameter(Alias = "Iso")]
        public List<double> Iso
        {
            get => _iso;
            set => SetProperty(ref _iso, value);
        }

        [AssignedParameter(Alias = "MakeupGasFlow")]
        public double MakeupGasFlow
        {
            get => _makeupGasFlow;
            set => SetProperty(ref _makeupGasFlow, value);
        }

        [AssignedParameter(Alias = "H2Flow")]
        public double H2Flow
        {
            get => _h2Flow;
            set => SetProperty(ref _h2Flow, value);
        }

        [AssignedParameter(Alias = "AirFlow")]
        public double AirFlow
        {
            get => _airFlow;
            set => SetProperty(ref _airFlow, value);
        }

        [AssignedParameter(Alias = "GasType")]
        public MakeupGasType GasType
        {
            get => _gasType;
            set => SetProperty(ref _gasType, value);
        }

        /// <summary>
        /// Decides whether pressures are converted and which out-of-norm flag a status code sets;
        /// the status setters read it when a status arrives, so a later mode change leaves existing
        /// flags as they were.
        /// </summary>
        [AssignedParameter(Alias = "GasMode")]
        public GasMode GasMode
        {
            get => _gasMode;
            set => SetProperty(ref _gasMode, value);
        }
        /// <summary>
        /// Starts with four raw mode values and shares the GasMode alias, but under
        /// AllowableParameter rather than AssignedParameter.
        /// </summary>
        [AllowableParameter(Alias = "GasMode")]
        public int[] GasModePossibilities
        {
            get => _gasModePossibilities;
            set => SetProperty(ref _gasModePossibilities, value);
        }

        [AssignedParameter(Alias = "AnalyzeColumnValue")]
        public double AnalyzeColumnValue
        {
            get => _analyzeColumnValue;
            set => SetProperty(ref _analyzeColumnValue, value);
        }

        [AssignedParameter(Alias = "PreColumnValue")]
        public double PreColumnValue
        {
            get => _preColumnValue;
            set => SetProperty(ref _preColumnValue, value);
        }

        [AssignedParameter(Alias = "GasSaver")]
        public bool GasSaver
        {
            get => _gasSaver;
            set => SetProperty(ref _gasSaver, value);
        }

        [AssignedParameter(Alias = "GasSaverFlow")]
        public double GasSaverFlow
        {
            get => _gasSaverFlow;
            set => SetProperty(ref _gasSaverFlow, value);
        }

        [AssignedParameter(Alias = "GasSaverTime")]
        public double GasSaverTime
        {
            get => _gasSaverTime;
            set => SetProperty(ref _gasSaverTime, value);
        }

        /// <summary>
        /// Maps to the working-pattern packet's SeptumPurgeFlow field, while the SeptumPurgeFlow
        /// property below maps to the extend packet's PurgeFlow.
        /// </summary>
        [AssignedParameter(Alias = "SeptumPurge")]
        public double SeptumPurge
        {
            get => _septumPurge;
            set => SetProperty(ref _septumPurge, value);
        }

        /// <summary>
        /// Mapped to the working-pattern packet's PFS, but TransferMode (when Iso has entries) and
        /// Cooling overwrite that packet field with Iso[0] right after mapping.
        /// </summary>
        [AssignedParameter(Alias = "PFS")]
        public double PFS
        {
            get => _pfs;
            set => SetProperty(ref _pfs, value);
        }

        /// <summary>
        /// Sent as InletType: true becomes Split and false becomes Capillary; read back, any
        /// InletType other than Split gives false. Also gates TotalFlowOutOfNorm in Flow mode.
        /// </summary>
        [AssignedParameter(Alias = "Split")]
        public bool Split
        {
            get => _split;
            set => SetProperty(ref _split, value);
        }

        /// <summary>
        /// Cast to ushort when written to the packet, so a ratio of 50.7 is sent as 50.
        /// </summary>
        [AssignedParameter(Alias = "SplitRatio")]
        public double SplitRatio
        {
            get => _splitRatio;
            set => SetProperty(ref _splitRatio, value);
        }

        [AssignedParameter(Alias = "SeptumPurgeMode")]
        public SeptumPurgeMode SeptumPurgeMode
        {
            get => _septumPurgeMode;
            set => SetProperty(ref _septumPurgeMode, value);
        }

        [AssignedParameter(Alias = "SeptumPurgeTime")]
        public double SeptumPurgeTime
        {
            get => _septumPurgeTime;
            set => SetProperty(ref _septumPurgeTime, value);
        }

        [AssignedParameter(Alias = "SeptumPurgeFlow")]
        public double SeptumPurgeFlow
        {
            get => _septumPurgeFlow;
            set => SetProperty(ref _septumPurgeFlow, value);
        }

        /// <summary>
        /// Filled from the status packet's TargetValue, the same field that
        /// ColumnPressureControlled, ColumnFlowControlled and CapLinearSpeedControlled are mapped
        /// from.
        /// </summary>
        [ControlledParameter(Alias = "TargetPFS")]
        public double TargetPFS
        {
            get => _targetPfs;
            set => SetProperty(ref _targetPfs, value);
        }

        /// <summary>
        /// Shares the ColumnPressure alias with the controlled value and warning flag below, each
        /// under its own attribute kind. This setter, like the others written with
        /// RaisePropertyChanged, raises a change on every write with no comparison to the old
        /// value.
        /// </summary>
        [MeasuredParameter(Alias = "ColumnPressure")]
        public double ColumnPressureMeasured
        {
            get => _columnPressureMeasured;
            set
            {
                _columnPressureMeasured = value;
                RaisePropertyChanged(ColumnPressureMeasuredPropertyName);
            }
        }
        /// <summary>
        /// Becomes NaN whenever a status update arrives outside Pressure mode, so a pressure target
        /// shows only in that mode.
        /// </summary>
        [ControlledParameter(Alias = "ColumnPressure")]
        public double ColumnPressureControlled
        {
            get => _columnPressureControlled;
            set => SetProperty(ref _columnPressureControlled, value);
        }
        [WarningParameter(Alias = "ColumnPressure")]
        public bool ColumnPressureOutOfNorm
        {
            get => _columnPressureOutOfNorm;
            set => SetProperty(ref _columnPressureOutOfNorm, value);
        }

        [MeasuredParameter(Alias = "ColumnFlow")]
        public double ColumnFlowMeasured
        {
            get => _columnFlowMeasured;
            set
            {
                _columnFlowMeasured = value;
                RaisePropertyChanged(ColumnFlowMeasuredPropertyName);
            }
        }
        /// <summary>
        /// Its mapping always sets NaN, whatever TargetValue the status packet carries.
        /// </summary>
        [ControlledParameter(Alias = "ColumnFlow")]
        public double ColumnFlowControlled
        {
            get => _columnFlowControlled;
            set
            {
                _columnFlowControlled = value;
                RaisePropertyChanged(ColumnFlowControlledPropertyName);
            }
        }
        /// <summary>
        /// One of the four flags combined by IsReady.
        /// </summary>
        [WarningParameter(Alias = "ColumnFlow")]
        public bool ColumnFlowOutOfNorm
        {
            get => _columnFlowOutOfNorm;
            set
            {
                _columnFlowOutOfNorm = value;
                RaisePropertyChanged(ColumnFlowOutOfNormPropertyName);
            }
        }

        [MeasuredParameter(Alias = "FlowMeasured")]
        public double FlowMeasured
        {
            get => _flowMeasured;
            set
            {
                _flowMeasured = value;
                RaisePropertyChanged(FlowMeasuredPropertyName);
            }
        }
        [MeasuredParameter(Alias = "SeptumPurgeMeasured")]
        public double SeptumPurgeMeasured
        {
            get => _septumPurgeMeasured;
            set
            {
                _septumPurgeMeasured = value;
                RaisePropertyChanged(SeptumPurgeMeasuredPropertyName);
            }
        }
        /// <summary>
        /// Reports the inlet type as the status packet gives it, kept apart from the Split setting
        /// sent to the device.
        /// </summary>
        [MeasuredParameter(Alias = "CapSplitStatus")]
        public InletType CapSplitStatus
        {
            get => _capSplitStatus;
            set
            {
                _capSplitStatus = value;
                RaisePropertyChanged(CapSplitStatusPropertyName);
            }
        }

        [MeasuredParameter(Alias = "TotalFlow")]
        public double TotalFlow
        {
            get => _totalFlow;
            set
            {
                _totalFlow = value;
                RaisePropertyChanged(TotalFlowPropertyName);
            }
        }
        /// <summary>
        /// Derived by the TotalFlowStatus setter rather than mapped from a packet.
        /// </summary>
        [WarningParameter(Alias = "TotalFlow")]
        public bool TotalFlowOutOfNorm
        {
            get => _totalFlowOutOfNorm;
            set => SetProperty(ref _totalFlowOutOfNorm, value);
        }

        [MeasuredParameter(Alias = "MakeUpFlowMeasured")]
        public double MakeUpFlowMeasured
        {
            get => _makeUpFlowMeasured;
            set
            {
                _makeUpFlowMeasured = value;
                RaisePropertyChanged(MakeUpFlowMeasuredPropertyName);
            }
        }
        [MeasuredParameter(Alias = "H2FlowMeasured")]
        public double H2FlowMeasured
        {
            get => _h2FlowMeasured;
            set
            {
                _h2FlowMeasured = value;
                RaisePropertyChanged(H2FlowMeasuredPropertyName);
            }
        }
        [MeasuredParameter(Alias = "AirFlowMeasured")]
        public double AirFlowMeasured
        {
            get => _airFlowMeasured;
            set
            {
                _airFlowMeasured = value;
                RaisePropertyChanged(AirFlowMeasuredPropertyName);
            }
        }

        [MeasuredParameter(Alias = "AnalyseColumnPressureMeasured")]
        public double AnalyseColumnPressureMeasured
        {
            get => _analyseColumnPressureMeasured;
            set
            {
                _analyseColumnPressureMeasured = value;
                RaisePropertyChanged(AnalyseColumnPressureMeasuredPropertyName);
            }
        }
        [MeasuredParameter(Alias = "PreColumnPressureMeasured")]
        public double PreColumnPressureMeasured
        {
            get => _preColumnPressureMeasured;
            set
            {
                _preColumnPressureMeasured = value;
                RaisePropertyChanged(PreColumnPressureMeasuredPropertyName);
            }
        }
        [MeasuredParameter(Alias = "AnalyseColumnFlowMeasured")]
        public double AnalyseColumnFlowMeasured
        {
            get => _analyseColumnFlowMeasured;
            set
            {
                _analyseColumnFlowMeasured = value;
                RaisePropertyChanged(AnalyseColumnFlowMeasuredPropertyName);
            }
        }

        [MeasuredParameter(Alias = "ColumnLinearSpeed")]
        public double ColumnLinearSpeedMeasured
        {
            get => _columnLinearSpeedMeasured;
            set
            {
                _columnLinearSpeedMeasured = value;
                RaisePropertyChanged(ColumnLinearSpeedMeasuredPropertyName);
            }
        }
        [ControlledParameter(Alias = "TotalFlow")]
        public double TargetTotalFlow
        {
            get => _targetTotalFlow;
            set
            {
                _targetTotalFlow = value;
                RaisePropertyChanged(TargetTotalFlowPropertyName);
            }
        }
        /// <summary>
        /// Comes from the first extra status packet, while its controlled value comes from the main
        /// status packet and its warning from ColumnPressureStatus.
        /// </summary>
        [MeasuredParameter(Alias = "CapLinearSpeed")]
        public double CapLinearSpeed
        {
            get => _capLinearSpeed;
            set
            {
                _capLinearSpeed = value;
                RaisePropertyChanged(CapLinearSpeedPropertyName);
            }
        }
        /// <summary>
        /// Mapped from the main status packet's TargetValue, not from the packet carrying
        /// CapLinearSpeed; NaN outside LinearSpeed mode and, unlike the pressure target, not
        /// unit-converted.
        /// </summary>
        [ControlledParameter(Alias = "CapLinearSpeed")]
        public double CapLinearSpeedControlled
        {
            get => _capLinearSpeedControlled;
            set
            {
                _capLinearSpeedControlled = value;
                RaisePropertyChanged(CapLinearSpeedControlledPropertyName);
            }
        }
        [WarningParameter(Alias = "CapLinearSpeed")]
        public bool CapLinearSpeedOutOfNorm
        {
            get => _capLinearSpeedOutOfNorm;
            set => SetProperty(ref _capLinearSpeedOutOfNorm, value);
        }

        [MeasuredParameter(Alias = "ColumnPressureStatus")]
        public int ColumnPressureStatus
        {
            get => _columnPressureStatus;
            set
            {
                _columnPressureStatus = value;
                RaisePropertyChanged(ColumnPressureStatusPropertyName);
                // A status of 1 flags column pressure only in Pressure mode and linear speed only
                // in LinearSpeed mode; any other status or mode clears both flags, so status 1 in
                // Flow mode leaves both false.
                ColumnPressureOutOfNorm = GasMode == GasMode.Pressure && value == 1;
                CapLinearSpeedOutOfNorm = GasMode == GasMode.LinearSpeed && value == 1;
            }
        }

        [MeasuredParameter(Alias = "TotalFlowStatus")]
        public int TotalFlowStatus
        {
            get => _totalFlowStatus;
            set
            {
                _totalFlowStatus = value;
                RaisePropertyChanged(TotalFlowStatusPropertyName);
                // && binds tighter than ||, so this reads (TotalFlow mode, or Flow mode with Split
                // on) and status 1; status 1 in Flow mode with Split off clears the flag.
                TotalFlowOutOfNorm = (GasMode == GasMode.TotalFlow || GasMode == GasMode.Flow && Split) && value == 1;
            }
        }
        /// <summary>
        /// This and the remaining status setters only store and announce the code; only
        /// ColumnPressureStatus and TotalFlowStatus derive warning flags.
        /// </summary>
        [MeasuredParameter(Alias = "SeptumPurgeStatus")]
        public int SeptumPurgeStatus
        {
            get => _septumPurgeStatus;
            set
            {
                _septumPurgeStatus = value;
                RaisePropertyChanged(SeptumPurgeStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "MakeupFlowStatus")]
        public int MakeupFlowStatus
        {
            get => _makeupFlowStatus;
            set
            {
                _makeupFlowStatus = value;
                RaisePropertyChanged(MakeupFlowStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "H2FlowStatus")]
        public int H2FlowStatus
        {
            get => _h2FlowStatus;
            set
            {
                _h2FlowStatus = value;
                RaisePropertyChanged(H2FlowStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "AirFlowStatus")]
        public int AirFlowStatus
        {
            get => _airFlowStatus;
            set
            {
                _airFlowStatus = value;
                RaisePropertyChanged(AirFlowStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "AnalyzeColumnPressureStatus")]
        public int AnalyzeColumnPressureStatus
        {
            get => _analyzeColumnPressureStatus;
            set
            {
                _analyzeColumnPressureStatus = value;
                RaisePropertyChanged(AnalyzeColumnPressureStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "AnalyzeColumnFlowStatus")]
        public int AnalyzeColumnFlowStatus
        {
            get => _analyzeColumnFlowStatus;
            set
            {
                _analyzeColumnFlowStatus = value;
                RaisePropertyChanged(AnalyzeColumnFlowStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "PreColumnPressureStatus")]
        public int PreColumnPressureStatus
        {
            get => _preColumnPressureStatus;
            set
            {
                _preColumnPressureStatus = value;
                RaisePropertyChanged(PreColumnPressureStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "PressureStatus")]
        public int PressureStatus
        {
            get => _pressureStatus;
            set
            {
                _pressureStatus = value;
                RaisePropertyChanged(PressureStatusPropertyName);
            }
        }
        [MeasuredParameter(Alias = "FlowStatus")]
        public int FlowStatus
        {
            get => _flowStatus;
            set
            {
                _flowStatus = value;
                RaisePropertyChanged(FlowStatusPropertyName);
            }
        }
        /// <summary>
        /// Used only by Cooling, which makes it the single program target.
        /// </summary>
        [AssignedParameter(Alias = "CoolingFlow")]
        public double CoolingFlow
        {
            get => _coolingFlow;
            set => SetProperty(ref _coolingFlow, value);
        }
        /// <summary>
        /// Starts empty, so TransferMode skips its PFS override and GetProgramPackets yields only
        /// the serial-0 packet until a program is loaded.
        /// </summary>
        private List<double> _iso = new List<double>();
        private int[] _gasModePossibilities = new[]{0, 1, 2, 6};

        /// <summary>
        /// Builds packets in two independent groups: the program and extend packets when gasChannel
        /// is not its default value, and the working-pattern and three status packets when
        /// gasChannelEx is not Main. A channel may get one group, both or neither; fields of a
        /// missing group stay null, which Packets filters out.
        /// </summary>
        public Gas(GasChannel gasChannel, GasChannel3 gasChannel3,GasChannelEx gasChannelEx, InstrumentInformationPacket instrumentInformationPacket)
        {
            _gasChannel = gasChannel;
            _gasChannel3 = gasChannel3;
            _gasChannelEx = gasChannelEx;
            _instrumentInformationPacket = instrumentInformationPacket;
            if (_gasChannel != default(GasChannel))
            {
                _pressureProgramSetupPacket = new GasPressureProgramSetupPacket
                {
                    GasChannel = gasChannel,
                };
                // Not mapped; PacketUpdated recognises this packet by comparing the sender with
                // the field.
                _pressureProgramSetupPacket.Updated += PacketUpdated;
                _workingModeExtendPacket = new WorkingModeExtendPacket
                {
                    ChannelNo = (byte)_gasChannel
                };
                _workingModeExtendPacket.Updated += PacketUpdated;
                // In each AddMap the first pair reads and writes the model property and the second
                // pair reads and writes the packet field.
                _mapper[_workingModeExtendPacket].AddMap(() => Split, b => Split = b, () => _workingModeExtendPacket.InletType == InletType.Split,b=> _workingModeExtendPacket.InletType = b?InletType.Split:InletType.Capillary);
                _mapper[_workingModeExtendPacket].AddMap(() => SplitRatio, b => SplitRatio = b, ()=> _workingModeExtendPacket.SplitRatio, b => _workingModeExtendPacket.SplitRatio = (ushort)b);
                _mapper[_workingModeExtendPacket].AddMap(() => SeptumPurgeMode, b => SeptumPurgeMode = b, () => _workingModeExtendPacket.SeptumPurgeMode, b => _workingModeExtendPacket.SeptumPurgeMode = b);
                _mapper[_workingModeExtendPacket].AddMap(() => SeptumPurgeTime, b => SeptumPurgeTime = b, () => _workingModeExtendPacket.PurgeTime, b => _workingModeExtendPacket.PurgeTime = b);
                _mapper[_workingModeExtendPacket].AddMap(() => SeptumPurgeFlow, b => SeptumPurgeFlow = b, () => _workingModeExtendPacket.PurgeFlow, b => _workingModeExtendPacket.PurgeFlow = b);
                // The channel number is a byte in the packet, so the enum goes through a byte cast
                // in both directions.
                _mapper[_workingModeExtendPacket].AddMap(() => GasChannel,b=>GasChannel=b,()=> (GasChannel)_workingModeExtendPacket.ChannelNo, b=> _workingModeExtendPacket.ChannelNo = (byte)b );
            }

            if (gasChannelEx != GasChannelEx.Main)
            {
                _gasWorkingPatternPacket = new GasWorkingPatternPacket
                {
                    GasChannel = _gasChannelEx
                };
                _gasWorkingPatternPacket.Updated += PacketUpdated;
                _mapper[_gasWorkingPatternPacket].AddMap(() => GasType, type => GasType = type, () => _gasWorkingPatternPacket.GasType, type => _gasWorkingPatternPacket.GasType = type);
                _mapper[_gasWorkingPatternPacket].AddMap(() => MakeupGasFlow, v => MakeupGasFlow = v, () => _gasWorkingPatternPacket.MakeupGasFlow, v => _gasWorkingPatternPacket.MakeupGasFlow = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => H2Flow, v => H2Flow = v, () => _gasWorkingPatternPacket.H2Flow, v => _gasWorkingPatternPacket.H2Flow = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => AirFlow, v => AirFlow = v, () => _gasWorkingPatternPacket.AirFlow, v => _gasWorkingPatternPacket.AirFlow = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => GasMode, v => GasMode = v, () => _gasWorkingPatternPacket.GasMode, v => _gasWorkingPatternPacket.GasMode = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => UseProgram, v => UseProgram = v, () => _gasWorkingPatternPacket.UseProgram, v => _gasWorkingPatternPacket.UseProgram = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => AnalyzeColumnValue, v => AnalyzeColumnValue = v, () => _gasWorkingPatternPacket.AnalyzeColumn, v => _gasWorkingPatternPacket.AnalyzeColumn = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => PreColumnValue, v => PreColumnValue = v, () => _gasWorkingPatternPacket.PreColumn, v => _gasWorkingPatternPacket.PreColumn = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => GasSaver, v => GasSaver = v, () => _gasWorkingPatternPacket.GasSaver, v => _gasWorkingPatternPacket.GasSaver = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => GasSaverFlow, v => GasSaverFlow = v, () => _gasWorkingPatternPacket.GasSaverFlow, v => _gasWorkingPatternPacket.GasSaverFlow = v);
                // Truncated to ushort when written, so a saver time of 12.9 is sent as 12.
                _mapper[_gasWorkingPatternPacket].AddMap(() => GasSaverTime, v => GasSaverTime = v, () => _gasWorkingPatternPacket.GasSaverTime, v => _gasWorkingPatternPacket.GasSaverTime = (ushort)v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => SeptumPurge, v => SeptumPurge = v, () => _gasWorkingPatternPacket.SeptumPurgeFlow, v => _gasWorkingPatternPacket.SeptumPurgeFlow = v);
                _mapper[_gasWorkingPatternPacket].AddMap(() => PFS, v => PFS = v, () => _gasWorkingPatternPacket.PFS, v => _gasWorkingPatternPacket.PFS = v);
                // The selector runs whenever the status packet invokes it, picking Inlet1Column
                // for InletColumn1, Inlet2Column for InletColumn2 and Inlet3Column for any other
                // non-Main channel.
                _gasStatusNotificationPacket = new GasStatusNotificationPacket(()=> _gasChannelEx == GasChannelEx.InletColumn1
                    ? _instrumentInformationPacket.Inlet1Column 
                    : _gasChannelEx == GasChannelEx.InletColumn2 
                        ? _instrumentInformationPacket.Inlet2Column
                        : _instrumentInformationPacket.Inlet3Column)
                {
                    GasChannel = _gasChannelEx
                };
                _gasStatusNotificationPacket.Updated += PacketUpdated;
                _mapper[_gasStatusNotificationPacket].AddMap(() => TargetPFS, d => TargetPFS = d, () => _gasStatusNotificationPacket.TargetValue, d => _gasStatusNotificationPacket.TargetValue = d);
                // The packet holds kPa: the model-side getter converts the shown value to kPa, and
                // the setter converts incoming kPa back to PressureUnit.
                _mapper[_gasStatusNotificationPacket].AddMap(()=> UnitsConverter.Convert(ColumnPressureMeasured,PressureUnit,PressureUnits.kPa),d=> ColumnPressureMeasured = UnitsConverter.Convert(d,PressureUnits.kPa,PressureUnit), () => _gasStatusNotificationPacket.ColumnPressure, d => _gasStatusNotificationPacket.ColumnPressure = d);
                // TargetValue counts as a pressure target only in Pressure mode, converted from
                // kPa; in any other mode ColumnPressureControlled becomes NaN.
                _mapper[_gasStatusNotificationPacket].AddMap(() => ColumnPressureControlled, d => ColumnPressureControlled = GasMode==GasMode.Pressure? UnitsConverter.Convert(d,PressureUnits.kPa, PressureUnit):double.NaN, () => _gasStatusNotificationPacket.TargetValue, d => _gasStatusNotificationPacket.TargetValue = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => FlowMeasured, d => FlowMeasured = d, () => _gasStatusNotificationPacket.Flow, d => _gasStatusNotificationPacket.Flow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => SeptumPurgeMeasured, d => SeptumPurgeMeasured = d, () => _gasStatusNotificationPacket.SeptumPurge, d => _gasStatusNotificationPacket.SeptumPurge = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => CapSplitStatus, d => CapSplitStatus = d, () => _gasStatusNotificationPacket.CapSplitStatus, d => _gasStatusNotificationPacket.CapSplitStatus = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => ColumnFlowMeasured, d => ColumnFlowMeasured = d, () => _gasStatusNotificationPacket.ColumnFlow, d => _gasStatusNotificationPacket.ColumnFlow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => ColumnFlowControlled, d => ColumnFlowControlled = double.NaN, () => _gasStatusNotificationPacket.TargetValue, d => _gasStatusNotificationPacket.TargetValue = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => TotalFlow, d => TotalFlow = d, () => _gasStatusNotificationPacket.TotalFlow, d => _gasStatusNotificationPacket.TotalFlow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => MakeUpFlowMeasured, d => MakeUpFlowMeasured = d, () => _gasStatusNotificationPacket.MakeupFlow, d => _gasStatusNotificationPacket.MakeupFlow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => H2FlowMeasured, d => H2FlowMeasured = d, () => _gasStatusNotificationPacket.H2Flow, d => _gasStatusNotificationPacket.H2Flow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => AirFlowMeasured, d => AirFlowMeasured = d, () => _gasStatusNotificationPacket.Air, d => _gasStatusNotificationPacket.Air = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => AnalyseColumnPressureMeasured, d => AnalyseColumnPressureMeasured = d, () => _gasStatusNotificationPacket.AnalyzeColumnPressure, d => _gasStatusNotificationPacket.AnalyzeColumnPressure = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => AnalyseColumnFlowMeasured, d => AnalyseColumnFlowMeasured = d, () => _gasStatusNotificationPacket.AnalyzeColumnFlow, d => _gasStatusNotificationPacket.AnalyzeColumnFlow = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => PreColumnPressureMeasured, d => PreColumnPressureMeasured = d, () => _gasStatusNotificationPacket.PreColumnPressure, d => _gasStatusNotificationPacket.PreColumnPressure = d);
                _mapper[_gasStatusNotificationPacket].AddMap(() => ColumnLinearSpeedMeasured, d => ColumnLinearSpeedMeasured = d, () => _gasStatusNotificationPacket.ColumnLinearSpeed, d => _gasStatusNotificationPacket.ColumnLinearSpeed = d);
                // A channel read from the packet rewrites _gasChannelEx, which the column selector
                // above also reads, so it changes which inlet column is picked.
                _mapper[_gasStatusNotificationPacket].AddMap(()=> GasChannelEx, ex => GasChannelEx = ex, ()=> _gasStatusNotificationPacket.GasChannel, ex => _gasStatusNotificationPacket.GasChannel = ex);
                _gasStatusNotificationPacket1 = new GasStatusNotificationPacket1
                {
                    GasChannel = _gasChannelEx
                };
                _gasStatusNotificationPacket1.Updated += PacketUpdated;
                _mapper[_gasStatusNotificationPacket1].AddMap(() => TargetTotalFlow, d => TargetTotalFlow = d, () => _gasStatusNotificationPacket1.TargetTotalFlow, d => _gasStatusNotificationPacket1.TargetTotalFlow = d);
                _mapper[_gasStatusNotificationPacket1].AddMap(() => CapLinearSpeed, d => CapLinearSpeed = d, () => _gasStatusNotificationPacket1.CapLinearSpeed, d => _gasStatusNotificationPacket1.CapLinearSpeed = d);
                // Registered under the main status packet, not packet 1, so it refreshes when the
                // main status packet updates.
                _mapper[_gasStatusNotificationPacket].AddMap(() => CapLinearSpeedControlled, d => CapLinearSpeedControlled = GasMode == GasMode.LinearSpeed ? d : double.NaN, () => _gasStatusNotificationPacket.TargetValue, d => _gasStatusNotificationPacket.TargetValue = d);
                _gasStatusNotificationPacket2 = new GasStatusNotificationPacket2
                {
                    GasChannel = _gasChannelEx
                };
                _gasStatusNotificationPacket2.Updated += PacketUpdated;
                // Status maps have empty packet-side setters: codes flow only from the packet to
                // the model, and mapping toward the packet writes nothing.
                _mapper[_gasStatusNotificationPacket2].AddMap(() => ColumnPressureStatus, i => ColumnPressureStatus = i, () => _gasStatusNotificationPacket2.ColumnPressureStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => TotalFlowStatus, i => TotalFlowStatus = i, () => _gasStatusNotificationPacket2.TotalFlowStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => SeptumPurgeStatus, i => SeptumPurgeStatus = i, () => _gasStatusNotificationPacket2.SeptumPurgeStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => MakeupFlowStatus, i => MakeupFlowStatus = i, () => _gasStatusNotificationPacket2.MakeupFlowStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => H2FlowStatus, i => H2FlowStatus = i, () => _gasStatusNotificationPacket2.H2FlowStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => AirFlowStatus, i => AirFlowStatus = i, () => _gasStatusNotificationPacket2.AirFlowStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => AnalyzeColumnPressureStatus, i => AnalyzeColumnPressureStatus = i, () => _gasStatusNotificationPacket2.AnalyzeColumnPressureStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => AnalyzeColumnFlowStatus, i => AnalyzeColumnFlowStatus = i, () => _gasStatusNotificationPacket2.AnalyzeColumnFlowStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => PreColumnPressureStatus, i => PreColumnPressureStatus = i, () => _gasStatusNotificationPacket2.PreColumnPressureStatus, i => {});
                _mapper[_gasStatusNotificationPacket2].AddMap(() => PressureStatus, i => PressureStatus = i, () => _gasStatusNotificationPacket2.PressureStatus, i =>{} );
                _mapper[_gasStatusNotificationPacket2].AddMap(() => FlowStatus, i => FlowStatus = i, () => _gasStatusNotificationPacket2.FlowStatus, i => {});
            }
        }

        /// <summary>
        /// Handles Updated from every subscribed packet. The program packet has no mapper group, so
        /// it must be caught first; any other sender is looked up in the mapper by instance and
        /// passed through ToOwner.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            if(sender == _pressureProgramSetupPacket)
                UpdateProgram((GasPressureProgramSetupPacket)sender);
            else
                _mapper[sender].ToOwner();
        }

        /// <summary>
        /// Folds one program packet into Iso at index SerialNo * 3. Serial 0 starts a new list,
        /// dropping older steps; a higher serial extends the current list with zeros. For SerialNo
        /// 2 the index is 6: the list grows to nine entries, [5] takes the rate, [6] the target and
        /// [7] the hold time. A step arriving before its predecessors leaves zeros in the skipped
        /// slots.
        /// </summary>
        private void UpdateProgram(GasPressureProgramSetupPacket packet)
        {
            if (packet == null)
                return;
            int index = packet.SerialNo * 3;
            var list = index == 0 ? new List<double>() : Iso;
            while (list.Count < index + 3)
                list.Add(0);
            // Serial 0 has no incoming rate, so only later steps write the slot just before their
            // target.
            if (index != 0)
                list[index - 1] = packet.PressureRate;
            // Packets carry kPa; in Pressure mode the target is stored in PressureUnit, in other
            // modes as received.
            list[index] = GasMode == GasMode.Pressure
                ? UnitsConverter.Convert(packet.TargetPressure, PressureUnits.kPa, PressureUnit)
                : packet.TargetPressure;
            list[index + 1] = packet.HoldTime;
            // Assigns a new list rather than the one just mutated, which for serials above 0 is
            // _iso itself.
            Iso = list.ToList();
        }

        /// <summary>
        /// Detaches PacketUpdated from each packet Packets yields, so only the packets the
        /// constructor created are touched.
        /// </summary>
        public void Dispose()
        {
            Packets.ProcessAll(p => { p.Updated -= PacketUpdated; });
        }

        /// <summary>
        /// Iterator, so nothing is mapped until a caller enumerates it. Yields the working-pattern
        /// packet, then the extend packet if it exists, then the program packets, each prepared
        /// just before it is handed out.
        /// </summary>
        public IEnumerable<IPacket> TransferMode()
        {
            _mapper[_gasWorkingPatternPacket].ToMember();
            // The step-0 target replaces the PFS value that ToMember just wrote, whenever Iso has
            // entries.
            if(Iso.Count>0)
                _gasWorkingPatternPacket.PFS = Iso[0];
            yield return _gasWorkingPatternPacket;
            if (_workingModeExtendPacket != null)
            {
                _mapper[_workingModeExtendPacket].ToMember();
                yield return _workingModeExtendPacket;
            }
            foreach (var packet in GetProgramPackets())
            {
                yield return packet;
            }
        }

        /// <summary>
        /// Starts at index -1 so the first pass creates and yields the serial-0 packet with rate 0;
        /// its target and hold are filled as the loop continues, so a consumer sees them only after
        /// enumeration moves past it. Each index 3n+2 starts the next packet with that rate. With
        /// Iso = [t0, h0, r1] two packets come out: serial 0 with t0 and h0, and serial 1 with rate
        /// r1 and no target or hold set here.
        /// </summary>
        private IEnumerable<IPacket> GetProgramPackets()
        {
            GasPressureProgramSetupPacket packet = new GasPressureProgramSetupPacket();
            for (int i = -1; i < Iso.Count; i++)
            {
                // In C# -1 % 3 is -1, so the starting pass matches neither of the first two cases;
                // in Pressure mode targets are converted from PressureUnit to kPa.
                if (i % 3 == 0)
                    packet.TargetPressure = GasMode == GasMode.Pressure?UnitsConverter.Convert(Iso[i], PressureUnit, PressureUnits.kPa):Iso[i];
                if (i % 3 == 1)
                    packet.HoldTime = Iso[i];
                // SerialNo is (i + 1) / 3: i = -1 gives 0, i = 2 gives 1, i = 5 gives 2.
                if (i % 3 == 2 || i < 0)
                {
                    packet = new GasPressureProgramSetupPacket
                    {
                        GasChannel = _gasChannel,
                        SerialNo = (byte)((i + 1) / 3),
                        PressureRate = i<0?0:Iso[i]
                    };
                    yield return packet;
                }
            }
        }

        /// <summary>
        /// Sends only the working-pattern packet after mapping model values into it; the program
        /// and extend packets are left out.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            _mapper[_gasWorkingPatternPacket].ToMember();
            yield return _gasWorkingPatternPacket;
        }

        /// <summary>
        /// Drops nulls, since which packets exist depends on the constructor's channel arguments.
        /// </summary>
        public IEnumerable<IPacket> Packets
        {
            get => GetPackets().Where(p => p != null);
        }
        /// <summary>
        /// Lists all six packet fields in a fixed order, null or not.
        /// </summary>
        private IEnumerable<IPacket> GetPackets()
        {
            yield return _pressureProgramSetupPacket;
            yield return _gasWorkingPatternPacket;
            yield return _workingModeExtendPacket;
            yield return _gasStatusNotificationPacket;
            yield return _gasStatusNotificationPacket1;
            yield return _gasStatusNotificationPacket2;
        }

        /// <summary>
        /// True only when none of the four out-of-norm flags is set; computed on each read and
        /// raises no change notification of its own.
        /// </summary>
        public bool IsReady => !ColumnPressureOutOfNorm && !CapLinearSpeedOutOfNorm && !ColumnFlowOutOfNorm && !TotalFlowOutOfNorm;
        /// <summary>
        /// This switches to Flow mode with a single program step that holds CoolingFlow, with zero
        /// hold time and a zero rate. Only the working-pattern packet is yielded, and it is
        /// refreshed from the model here.
        /// </summary>
        public IEnumerable<IPacket> Cooling()
        {
            // These assignments run only when the caller enumerates the result; GasMode is set
            // before the mapping so the packet carries Flow mode, and the Iso setter stores
            // CoolingFlow without unit conversion.
            GasMode = GasMode.Flow;
            Iso = new List<double>{CoolingFlow,0,0};
            _mapper[_gasWorkingPatternPacket].ToMember();
            _gasWorkingPatternPacket.PFS = Iso[0];
            yield return _gasWorkingPatternPacket;
        }

        /// <summary>
        /// Each constant equals its property's name and is what the RaisePropertyChanged setters
        /// pass, so renaming a property also means changing its constant string.
        /// </summary>
        public const string GasChannelPropertyName = "GasChannel";
        private GasChannel _gasChannel;
        public const string GasChannel3PropertyName = "GasChannel3";
        private GasChannel3 _gasChannel3;
        public const string PressureUnitPropertyName = "PressureUnit";
        private PressureUnits _pressureUnit;
        public const string GasChannelExPropertyName = "GasChannelEx";
        private GasChannelEx _gasChannelEx;
        public const string UseProgramPropertyName = "UseProgram";
        private bool _useProgram;
        public const string IsoPropertyName = "Iso";
        public const string MakeupGasFlowPropertyName = "MakeupGasFlow";
        private double _makeupGasFlow;
        public const string H2FlowPropertyName = "H2Flow";
        private double _h2Flow;
        public const string AirFlowPropertyName = "AirFlow";
        private double _airFlow;
        public const string GasTypePropertyName = "GasType";
        private MakeupGasType _gasType;
        public const string GasModePropertyName = "GasMode";
        private GasMode _gasMode;
        public const string GasModePossibilitiesPropertyName = "GasModePossibilities";
        public const string AnalyzeColumnValuePropertyName = "AnalyzeColumnValue";
        private double _analyzeColumnValue;
        public const string PreColumnValuePropertyName = "PreColumnValue";
        private double _preColumnValue;
        public const string GasSaverPropertyName = "GasSaver";
        private bool _gasSaver;
        public const string GasSaverFlowPropertyName = "GasSaverFlow";
        private double _gasSaverFlow;
        public const string GasSaverTimePropertyName = "GasSaverTime";
        private double _gasSaverTime;
        public const string SeptumPurgePropertyName = "SeptumPurge";
        private double _septumPurge;
        public const string PFSPropertyName = "PFS";
        private double _pfs;
        public const string SplitPropertyName = "Split";
        private bool _split;
        public const string SplitRatioPropertyName = "SplitRatio";
        private double _splitRatio;
        public const string SeptumPurgeModePropertyName = "SeptumPurgeMode";
        private SeptumPurgeMode _septumPurgeMode;
        public const string SeptumPurgeTimePropertyName = "SeptumPurgeTime";
        private double _septumPurgeTime;
        public const string SeptumPurgeFlowPropertyName = "SeptumPurgeFlow";
        private double _septumPurgeFlow;
        public const string TargetPFSPropertyName = "TargetPFS";
        private double _targetPfs;
        public const string ColumnPressureMeasuredPropertyName = "ColumnPressureMeasured";
        private double _columnPressureMeasured;
        public const string ColumnPressureControlledPropertyName = "ColumnPressureControlled";
        private double _columnPressureControlled;
        public const string ColumnPressureOutOfNormPropertyName = "ColumnPressureOutOfNorm";
        private bool _columnPressureOutOfNorm;
        public const string ColumnFlowMeasuredPropertyName = "ColumnFlowMeasured";
        private double _columnFlowMeasured;
        public const string ColumnFlowControlledPropertyName = "ColumnFlowControlled";
        private double _columnFlowControlled;
        public const string ColumnFlowOutOfNormPropertyName = "ColumnFlowOutOfNorm";
        private bool _columnFlowOutOfNorm;
        public const string FlowMeasuredPropertyName = "FlowMeasured";
        private double _flowMeasured;
        public const string SeptumPurgeMeasuredPropertyName = "SeptumPurgeMeasured";
        private double _septumPurgeMeasured;
        public const string CapSplitStatusPropertyName = "CapSplitStatus";
        private InletType _capSplitStatus;
        public const string TotalFlowPropertyName = "TotalFlow";
        private double _totalFlow;
        public const string TotalFlowOutOfNormPropertyName = "TotalFlowOutOfNorm";
        private bool _totalFlowOutOfNorm;
        public const string MakeUpFlowMeasuredPropertyName = "MakeUpFlowMeasured";
        private double _makeUpFlowMeasured;
        public const string H2FlowMeasuredPropertyName = "H2FlowMeasured";
        private double _h2FlowMeasured;
        public const string AirFlowMeasuredPropertyName = "AirFlowMeasured";
        private double _airFlowMeasured;
        public const string AnalyseColumnPressureMeasuredPropertyName = "AnalyseColumnPressureMeasured";
        private double _analyseColumnPressureMeasured;
        public const string PreColumnPressureMeasuredPropertyName = "PreColumnPressureMeasured";
        private double _preColumnPressureMeasured;
        public const string AnalyseColumnFlowMeasuredPropertyName = "AnalyseColumnFlowMeasured";
        private double _analyseColumnFlowMeasured;
        public const string ColumnLinearSpeedMeasuredPropertyName = "ColumnLinearSpeedMeasured";
        private double _columnLinearSpeedMeasured;
        public const string TargetTotalFlowPropertyName = "TargetTotalFlow";
        private double _targetTotalFlow;
        public const string CapLinearSpeedPropertyName = "CapLinearSpeed";
        private double _capLinearSpeed;
        public const string CapLinearSpeedControlledPropertyName = "CapLinearSpeedControlled";
        private double _capLinearSpeedControlled;
        public const string CapLinearSpeedOutOfNormPropertyName = "CapLinearSpeedOutOfNorm";
        private bool _capLinearSpeedOutOfNorm;
        public const string ColumnPressureStatusPropertyName = "ColumnPressureStatus";
        private int _columnPressureStatus;
        public const string TotalFlowStatusPropertyName = "TotalFlowStatus";
        private int _totalFlowStatus;
        public const string SeptumPurgeStatusPropertyName = "SeptumPurgeStatus";
        private int _septumPurgeStatus;
        public const string MakeupFlowStatusPropertyName = "MakeupFlowStatus";
        private int _makeupFlowStatus;
        public const string H2FlowStatusPropertyName = "H2FlowStatus";
        private int _h2FlowStatus;
        public const string AirFlowStatusPropertyName = "AirFlowStatus";
        private int _airFlowStatus;
        public const string AnalyzeColumnPressureStatusPropertyName = "AnalyzeColumnPressureStatus";
        private int _analyzeColumnPressureStatus;
        public const string AnalyzeColumnFlowStatusPropertyName = "AnalyzeColumnFlowStatus";
        private int _analyzeColumnFlowStatus;
        public const string PreColumnPressureStatusPropertyName = "PreColumnPressureStatus";
        private int _preColumnPressureStatus;
        public const string PressureStatusPropertyName = "PressureStatus";
        private int _pressureStatus;
        public const string FlowStatusPropertyName = "FlowStatus";
        private int _flowStatus;
        public const string CoolingFlowPropertyName = "CoolingFlow";
        private double _coolingFlow;
    }
}
