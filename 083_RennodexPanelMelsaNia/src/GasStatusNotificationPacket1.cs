/*
 * Encodes and decodes a gas status notification with one fixed 12-byte layout for every channel.
 * The layout is the channel byte, one ignored byte, target total flow and capillary linear speed
 * as 16-bit hundredths, then 6 padding bytes. SelectPacket finds the instance for the incoming
 * channel by peeking the first byte.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class GasStatusNotificationPacket1: PacketBase, IExtraIdPacket
{
    protected override byte P => 0x08;
    protected override byte C => 0x81;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte) GasChannel, b => GasChannel = (GasChannelEx) b);
        wrapper.Skip(1);
        // Scaled by 100 like the other gas values: 2.5 travels as 250 and reads back as 2.5, so
        // the range is 0 to 655.35.
        wrapper.AsUInt16(() => TargetTotalFlow * 100, d => TargetTotalFlow = (double) d / 100);
        wrapper.AsUInt16(() => CapLinearSpeed * 100, d => CapLinearSpeed = (double) d / 100);
        wrapper.Skip(6);
        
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

    private double _targetTotalFlow;

    public string TargetTotalFlowPropertyName = "TargetTotalFlow";
    public double TargetTotalFlow 
    { 
        get => _targetTotalFlow; 
        set => SetProperty(ref _targetTotalFlow, value); 
    }

    private double _capLinearSpeed;

    public string CapLinearSpeedPropertyName = "CapLinearSpeed";
    public double CapLinearSpeed 
    { 
        get => _capLinearSpeed; 
        set => SetProperty(ref _capLinearSpeed, value); 
    }
    
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var channel = GasChannelEx.AuxEPC1;
        // Peeks the channel byte and rewinds it so the matched packet's Serialize reads it again.
        wrapper.AsByte(() => channel, ex => channel = ex);
        wrapper.Back(1);
        return source.OfType<GasStatusNotificationPacket1>().FirstOrDefault(p => p.GasChannel == channel);
    }
}
