/*
 * Decodes and encodes a gas status notification whose payload layout depends on the gas channel in
 * its first byte. For inlet columns it also depends on a column type, which is read through a
 * callback each time the packet is serialized. One Serialize method drives both directions through
 * the Wrapper: each AsByte/AsUInt16 call pairs a getter that supplies an outgoing value with a
 * setter that stores an incoming one, so the order of calls in Serialize is the wire order.
 * Measurements travel as 16-bit integers in hundredths. SelectPacket peeks the channel byte
 * without consuming it, so the instance for that channel can then read the same bytes in
 * Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
/// Implements IExtraIdPacket so that, beyond its P/C pair, the channel byte tells instances apart.
/// If a collection holds two instances for one channel, only the first one is ever selected.
/// </summary>
internal class GasStatusNotificationPacket: PacketBase, IExtraIdPacket
{
    /// <summary>
    /// Invoked on every Serialize call rather than read once, so the inlet layout follows whatever
    /// column type the callback reports at that moment. It is only called for the three InletColumn
    /// channels.
    /// </summary>
    private readonly Func<ColumnType> _columnType;

    public GasStatusNotificationPacket(Func<ColumnType> columnTypeGetter)
    {
        _columnType = columnTypeGetter;
    }

    /// <summary>
    /// P is the same (0x08) for all three gas status packets, while C (0x80 here) is what tells
    /// them apart.
    /// </summary>
    protected override byte P => 0x08;
    protected override byte C => 0x80;

    public override void Serialize(Wrapper wrapper)
    {
        // The channel byte must be handled before the switch. When reading, the setter assigns
        // GasChannel so the branch matches the incoming data; when writing, the current GasChannel
        // selects the layout.
        wrapper.AsByte(() => (byte) GasChannel, b => GasChannel = (GasChannelEx) b);

        switch (GasChannel)
        {
            case GasChannelEx.InletColumn1:
            case GasChannelEx.InletColumn2:
            case GasChannelEx.InletColumn3:
            {
                // With ColumnType.None nothing follows the channel byte, so only 1 byte is
                // consumed for the packet.
                switch (_columnType())
                {
                    case ColumnType.None:
                        break;
                    case ColumnType.PackedColumn:
                        // Only bit 0x02 matters: reading 0x02 or 0x03 sets PressureFlowProgram and
                        // reading 0x01 clears it. Writing emits 0x02 or 0x00.
                        wrapper.AsByte(() => PressureFlowProgram ? (byte) 0x02 : (byte) 0x00, 
                                       b => PressureFlowProgram = (b & 0x02) > 0);
                        // Values are carried in hundredths: 12.34 is sent as 1234 and 1234 reads
                        // back as 12.34. A received value therefore lies between 0 and 655.35.
                        wrapper.AsUInt16(() => TargetValue * 100, d => TargetValue = (double) d / 100);
                        wrapper.AsUInt16(() => ColumnPressure * 100, d => ColumnPressure = (double) d / 100);
                        wrapper.AsUInt16(() => SeptumPurge * 100, d => SeptumPurge = (double) d / 100);
                        // The padding keeps this branch at 11 bytes after the channel byte (1 flag
                        // + 3×2 + 4), the same length as every other non-empty branch.
                        wrapper.Skip(4);
                        break;
                    case ColumnType.CapillaryColumn:
                        // Two flags share this byte through the helpers. Index 0 is true for a
                        // split inlet, and index 1 is PressureFlowProgram; a read with index 0
                        // false yields Splitless.
                        wrapper.AsByte(() => new[] {CapSplitStatus == InletType.Split, PressureFlowProgram}.ToByte(),
                                       b =>
                                       {
                                           var ds = b.ToBoolArray();
                                           CapSplitStatus = ds[0] ? InletType.Split : InletType.Splitless;
                                           PressureFlowProgram = ds[1];
                                       });
                        // Five 16-bit values fill the 11 bytes (1 + 5×2) without padding, where
                        // the packed-column branch has two fewer values and pads instead.
                        wrapper.AsUInt16(() => TargetValue * 100, d => TargetValue = (double) d / 100);
                        wrapper.AsUInt16(() => ColumnPressure * 100, d => ColumnPressure = (double) d / 100);
                        wrapper.AsUInt16(() => ColumnFlow * 100, d => ColumnFlow = (double) d / 100);
                        wrapper.AsUInt16(() => TotalFlow * 100, d => TotalFlow = (double) d / 100);
                        wrapper.AsUInt16(() => SeptumPurge * 100, d => SeptumPurge = (double) d / 100);
                        break;
                    default:
                        // An unrecognized ColumnType aborts serialization after the channel byte
                        // has already been processed.
                        throw  new ArgumentOutOfRangeException();
                }
                break;
            }
            // Detector channels carry makeup, H2 and air flows in hundredths, with the same flag
            // byte and 4-byte padding as the packed-column layout.
            case GasChannelEx.Detector1:
            case GasChannelEx.Detector2:
            case GasChannelEx.Detector3:
                wrapper.AsByte(() => PressureFlowProgram ? (byte) 0x02 : (byte) 0x00, 
                    b => PressureFlowProgram = (b & 0x02) > 0);
                wrapper.AsUInt16(() => MakeupFlow * 100, d => MakeupFlow = (double) d / 100);
                wrapper.AsUInt16(() => H2Flow * 100, d => H2Flow = (double) d / 100);
                wrapper.AsUInt16(() => Air * 100, d => Air = (double) d / 100);
                wrapper.Skip(4);
                break;
            // Auxiliary EPC channels use the same 11-byte shape, carrying analyze-column pressure
            // and flow and pre-column pressure.
            case GasChannelEx.AuxEPC1:
            case GasChannelEx.AuxEPC2:
            case GasChannelEx.AuxEPC3:
            case GasChannelEx.AuxEPC4:
                wrapper.AsByte(() => PressureFlowProgram ? (byte) 0x02 : (byte) 0x00, 
                    b => PressureFlowProgram = (b & 0x02) > 0);
                wrapper.AsUInt16(() => AnalyzeColumnPressure * 100, d => AnalyzeColumnPressure = (double) d / 100);
                wrapper.AsUInt16(() => AnalyzeColumnFlow * 100, d => AnalyzeColumnFlow = (double) d / 100);
                wrapper.AsUInt16(() => PreColumnPressure * 100, d => PreColumnPressure = (double) d / 100);
                wrapper.Skip(4);
                break;
            // These inlet channels ignore the column type callback and always use four values plus
            // 2 padding bytes: 1 + 4×2 + 2 = 11.
            case GasChannelEx.NAInletColumn1:
            case GasChannelEx.NAInletColumn2:
            case GasChannelEx.NAInletColumn3:
                wrapper.AsByte(() => PressureFlowProgram ? (byte) 0x02 : (byte) 0x00, 
                    b => PressureFlowProgram = (b & 0x02) > 0);
                wrapper.AsUInt16(() => TargetValue * 100, d => TargetValue = (double) d / 100);
                wrapper.AsUInt16(() => ColumnPressure * 100, d => ColumnPressure = (double) d / 100);
                wrapper.AsUInt16(() => ColumnFlow * 100, d => ColumnFlow = (double) d / 100);
                wrapper.AsUInt16(() => ColumnLinearSpeed * 100, d => ColumnLinearSpeed = (double) d / 100);
                wrapper.Skip(2);
                break;
            default:
                // When reading an unknown channel, GasChannel has already been set to that value
                // before this throws.
                throw  new ArgumentOutOfRangeException();
        }

        // The update is raised only on the read path, and only after every field of the chosen
        // branch has been assigned.
        if (wrapper is ReaderWrapper)
        {
            RaiseUpdated();
        }
    }

    private GasChannelEx _gasChannel;
    private bool _pressureFlowProgram;
    private double _targetValue;
    private double _columnPressure;
    private double _flow;
    private double _septumPurge;
    private InletType _capSplitStatus;
    private double _columnFlow;
    private double _totalFlow;
    private double _makeupFlow;
    private double _h2Flow;
    private double _air;
    private double _analyzeColumnPressure;
    private double _analyzeColumnFlow;
    private double _preColumnPressure;
    private double _columnLinearSpeed;

    public string GasChannelPropertyName = "GasChannel";
    public GasChannelEx GasChannel 
    { 
        get => _gasChannel; 
        set => SetProperty(ref _gasChannel, value); 
    }

    public string PressureFlowProgramPropertyName = "PressureFlowProgram";
    public bool PressureFlowProgram 
    { 
        get => _pressureFlowProgram; 
        set => SetProperty(ref _pressureFlowProgram, value); 
    }

    public string TargetValuePropertyName = "TargetValue";
    public double TargetValue 
    { 
        get => _targetValue; 
        set => SetProperty(ref _targetValue, value); 
    }

    public string ColumnPressurePropertyName = "ColumnPressure";
    public double ColumnPressure 
    { 
        get => _columnPressure; 
        set => SetProperty(ref _columnPressure, value); 
    }

    public string FlowPropertyName = "Flow";
    public double Flow 
    { 
        get => _flow; 
        set => SetProperty(ref _flow, value); 
    }

    public string SeptumPurgePropertyName = "SeptumPurge";
    public double SeptumPurge 
    { 
        get => _septumPurge; 
        set => SetProperty(ref _septumPurge, value); 
    }

    public string CapSplitStatusPropertyName = "CapSplitStatus";
    public InletType CapSplitStatus 
    { 
        get => _capSplitStatus; 
        set => SetProperty(ref _capSplitStatus, value); 
    }

    public string ColumnFlowPropertyName = "ColumnFlow";
    public double ColumnFlow 
    { 
        get => _columnFlow; 
        set => SetProperty(ref _columnFlow, value); 
    }

    public string TotalFlowPropertyName = "TotalFlow";
    public double TotalFlow 
    { 
        get => _totalFlow; 
        set => SetProperty(ref _totalFlow, value); 
    }

    public string MakeupFlowPropertyName = "MakeupFlow";
    public double MakeupFlow 
    { 
        get => _makeupFlow; 
        set => SetProperty(ref _makeupFlow, value); 
    }

    public string H2FlowPropertyName = "H2Flow";
    public double H2Flow 
    { 
        get => _h2Flow; 
        set => SetProperty(ref _h2Flow, value); 
    }

    public string AirPropertyName = "Air";
    public double Air 
    { 
        get => _air; 
        set => SetProperty(ref _air, value); 
    }

    public string AnalyzeColumnPressurePropertyName = "AnalyzeColumnPressure";
    public double AnalyzeColumnPressure 
    { 
        get => _analyzeColumnPressure; 
        set => SetProperty(ref _analyzeColumnPressure, value); 
    }

    public string AnalyzeColumnFlowPropertyName = "AnalyzeColumnFlow";
    public double AnalyzeColumnFlow 
    { 
        get => _analyzeColumnFlow; 
        set => SetProperty(ref _analyzeColumnFlow, value); 
    }

    public string PreColumnPressurePropertyName = "PreColumnPressure";
    public double PreColumnPressure 
    { 
        get => _preColumnPressure; 
        set => SetProperty(ref _preColumnPressure, value); 
    }

    public string ColumnLinearSpeedPropertyName = "ColumnLinearSpeed";
    public double ColumnLinearSpeed 
    { 
        get => _columnLinearSpeed; 
        set => SetProperty(ref _columnLinearSpeed, value); 
    }

    /// <summary>
    /// Reads the channel byte into a local, then rewinds one byte so the chosen packet's Serialize
    /// starts at the channel again. Returns the first packet of this type with that channel, or
    /// null if none matches.
    /// </summary>
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        // AuxEPC1 is only what the getter would report; on a read the setter replaces it with the
        // incoming channel.
        var channel = GasChannelEx.AuxEPC1;
        wrapper.AsByte(() => (byte) channel, ex => channel = (GasChannelEx) ex);
        wrapper.Back(1);
        return source.OfType<GasStatusNotificationPacket>().FirstOrDefault(p => p.GasChannel == channel);
    }
}
