/*
 * Carries raw per-channel status bytes: after the channel byte come three single-byte statuses
 * whose meaning depends on the channel group. They are copied without scaling. Standard and NA
 * inlet columns share one layout here, detectors and auxiliary EPC channels each have their own,
 * and any other channel throws ArgumentOutOfRangeException. The same Serialize call reads or
 * writes depending on the wrapper, and raises an update only after a read. SelectPacket peeks the
 * channel to pick the stored instance, so each channel's packet keeps its own status values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
/// Set apart from the other two gas status packets by C = 0x82, and keyed per channel through
/// IExtraIdPacket.
/// </summary>
internal class GasStatusNotificationPacket2: PacketBase, IExtraIdPacket
{
    protected override byte P => 0x08;
    protected override byte C => 0x82;

    public override void Serialize(Wrapper wrapper)
    {
        // Read first because it picks the branch; every supported channel then takes exactly 4
        // bytes in total.
        wrapper.AsByte(() => (byte) GasChannel, b => GasChannel = (GasChannelEx) b);
        switch (GasChannel)
        {
            // Both inlet families share these three statuses, and no column type is consulted,
            // unlike in the value packet.
            case GasChannelEx.InletColumn1:
            case GasChannelEx.InletColumn2:
            case GasChannelEx.InletColumn3:
            case GasChannelEx.NAInletColumn1:
            case GasChannelEx.NAInletColumn2:
            case GasChannelEx.NAInletColumn3:
                // Status bytes are stored exactly as received, so any value from 0 to 255 is kept
                // unchanged.
                wrapper.AsByte(() => ColumnPressureStatus, b => ColumnPressureStatus = b);
                wrapper.AsByte(() => TotalFlowStatus, b => TotalFlowStatus = b);
                wrapper.AsByte(() => SeptumPurgeStatus, b => SeptumPurgeStatus = b);
                break;
            // Detector statuses cover makeup, H2 and air flow in that wire order.
            case GasChannelEx.Detector1:
            case GasChannelEx.Detector2:
            case GasChannelEx.Detector3:
                wrapper.AsByte(() => MakeupFlowStatus, b => MakeupFlowStatus = b);
                wrapper.AsByte(() => H2FlowStatus, b => H2FlowStatus = b);
                wrapper.AsByte(() => AirFlowStatus, b => AirFlowStatus = b);
                break;
            // Auxiliary EPC statuses cover analyze-column pressure, analyze-column flow and
            // pre-column pressure in that order.
            case GasChannelEx.AuxEPC1:
            case GasChannelEx.AuxEPC2:
            case GasChannelEx.AuxEPC3:
            case GasChannelEx.AuxEPC4:
                wrapper.AsByte(() => AnalyzeColumnPressureStatus, b => AnalyzeColumnPressureStatus = b);
                wrapper.AsByte(() => AnalyzeColumnFlowStatus, b => AnalyzeColumnFlowStatus = b);
                wrapper.AsByte(() => PreColumnPressureStatus, b => PreColumnPressureStatus = b);
                break;
            default:
                // Reached for an unlisted channel after the channel byte has already been handled.
                throw new ArgumentOutOfRangeException();
        }
        
        // Raised only when reading, after all three status bytes for the channel are assigned.
        if (wrapper is ReaderWrapper)
        {
            RaiseUpdated();
        }
    }

    private GasChannelEx _gasChannel;

    public string GasChannelPropertyName = "GasChannel";
    public GasChannelEx GasChannel 
    { 
        get => _gasChannel; 
        set => SetProperty(ref _gasChannel, value); 
    }

    private byte _columnPressureStatus;

    public string ColumnPressureStatusPropertyName = "ColumnPressureStatus";
    public byte ColumnPressureStatus 
    { 
        get => _columnPressureStatus; 
        set => SetProperty(ref _columnPressureStatus, value); 
    }

    private byte _totalFlowStatus;

    public string TotalFlowStatusPropertyName = "TotalFlowStatus";
    public byte TotalFlowStatus 
    { 
        get => _totalFlowStatus; 
        set => SetProperty(ref _totalFlowStatus, value); 
    }

    private byte _septumPurgeStatus;

    public string SeptumPurgeStatusPropertyName = "SeptumPurgeStatus";
    public byte SeptumPurgeStatus 
    { 
        get => _septumPurgeStatus; 
        set => SetProperty(ref _septumPurgeStatus, value); 
    }

    private byte _makeupFlowStatus;

    public string MakeupFlowStatusPropertyName = "MakeupFlowStatus";
    public byte MakeupFlowStatus 
    { 
        get => _makeupFlowStatus; 
        set => SetProperty(ref _makeupFlowStatus, value); 
    }

    private byte _h2FlowStatus;

    public string H2FlowStatusPropertyName = "H2FlowStatus";
    public byte H2FlowStatus 
    { 
        get => _h2FlowStatus; 
        set => SetProperty(ref _h2FlowStatus, value); 
    }

    private byte _airFlowStatus;

    public string AirFlowStatusPropertyName = "AirFlowStatus";
    public byte AirFlowStatus 
    { 
        get => _airFlowStatus; 
        set => SetProperty(ref _airFlowStatus, value); 
    }

    private byte _analyzeColumnPressureStatus;

    public string AnalyzeColumnPressureStatusPropertyName = "AnalyzeColumnPressureStatus";
    public byte AnalyzeColumnPressureStatus 
    { 
        get => _analyzeColumnPressureStatus; 
        set => SetProperty(ref _analyzeColumnPressureStatus, value); 
    }

    private byte _analyzeColumnFlowStatus;

    public string AnalyzeColumnFlowStatusPropertyName = "AnalyzeColumnFlowStatus";
    public byte AnalyzeColumnFlowStatus 
    { 
        get => _analyzeColumnFlowStatus; 
        set => SetProperty(ref _analyzeColumnFlowStatus, value); 
    }

    private byte _preColumnPressureStatus;

    public string PreColumnPressureStatusPropertyName = "PreColumnPressureStatus";
    public byte PreColumnPressureStatus 
    { 
        get => _preColumnPressureStatus; 
        set => SetProperty(ref _preColumnPressureStatus, value); 
    }

    private byte _pressureStatus;

    public string PressureStatusPropertyName = "PressureStatus";
    public byte PressureStatus 
    { 
        get => _pressureStatus; 
        set => SetProperty(ref _pressureStatus, value); 
    }

    private byte _flowStatus;

    public string FlowStatusPropertyName = "FlowStatus";
    public byte FlowStatus 
    { 
        get => _flowStatus; 
        set => SetProperty(ref _flowStatus, value); 
    }

    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var channel = GasChannelEx.AuxEPC1;
        wrapper.AsByte(() => channel, ex => channel = ex);
        // Rewinding one byte leaves the channel in place for the matched packet's Serialize. Null
        // comes back when no stored packet has that channel, and with duplicates only the first
        // one receives the data.
        wrapper.Back(1);
        return source.OfType<GasStatusNotificationPacket2>().FirstOrDefault(p => p.GasChannel == channel);
    }
}
