/*
 * Holds one channel's configuration as a twelve-byte body: a packed channel/enable byte, a packed
 * sync-flags byte, then ten single-byte fields. Serialize runs the same AsByte calls in both
 * directions, so their order alone fixes the layout, and after a read it raises Updated once every
 * property is set. SelectPacket and IsEqualsWith pick and compare instances by ChannelNumber.
 */
using System.Collections.Generic;
using System.Linq;

using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class ChannelConfigurationPacket : PacketBase, IExtraIdPacket
{
    /// <summary>
    /// Name passed to SetProperty for ChannelNumber, as with every *PropertyName field here; these
    /// are public writable fields, so reassigning one changes the name its setter reports.
    /// </summary>
    public string ChannelNumberPropertyName = nameof(ChannelNumber);

    public string IsEnabledPropertyName = nameof(IsEnabled);


    public string SyncWithChannel1PropertyName = nameof(SyncWithChannel1);

    public string SyncWithChannel2PropertyName = nameof(SyncWithChannel2);

    public string SyncWithChannel3PropertyName = nameof(SyncWithChannel3);


    public string AutosamplerPositionPropertyName = nameof(AutosamplerPosition);


    public string ValvePropertyName = nameof(Valve);


    public string InletPropertyName = nameof(Inlet);


    public string ColumnPropertyName = nameof(Column);


    public string DetectorPositionPropertyName = nameof(DetectorPosition);


    public string AuxHeatingPropertyName = nameof(AuxHeating);

    public string AuxEpcPropertyName = nameof(AuxEpc);


    public string B9PropertyName = nameof(B9);

    public string B10PropertyName = nameof(B10);

    public string B11PropertyName = nameof(B11);


    /// <summary>
    /// Header bytes read through PacketBase's explicit IPacket members; only C differs from the
    /// channel status packet.
    /// </summary>
    protected override byte M => 0x72;

    protected override byte P => 0x00;

    protected override byte C => 0x40;

    /// <summary>
    /// Each AsByte call covers one byte position with a getter and a setter, so this single method
    /// both encodes and decodes; moving or dropping a call shifts every later byte.
    /// </summary>
    public override void Serialize(Wrapper wrapper)
    {
        // Byte 0 keeps the enable flag in bit 2 and the channel in bits 0–1: channel 2 enabled
        // writes 0b0100 | 2 = 6, and reading 6 gives 6 & 3 = 2 and enabled, since 6 & 4 > 0. Only
        // channels 0–3 round-trip, because reading masks off the higher bits.
        wrapper.AsByte(() => (byte)((IsEnabled ? 0b0100 : 0) | ChannelNumber),
                       i =>
                       {
                           ChannelNumber = i & 0x03;
                           IsEnabled = (i & 0b0100) > 0;
                       });

        // Byte 1 has one sync flag per channel in bits 0–2; syncing with channels 1 and 3 gives
        // 0b101 = 5, and higher bits are ignored on reading.
        wrapper.AsByte(() => (byte)((SyncWithChannel1 ? 0b0000_0001 : 0) | (SyncWithChannel2 ? 0b0000_0010 : 0) | (SyncWithChannel3 ? 0b0000_0100 : 0)),
                       i =>
                       {
                           SyncWithChannel1 = (i & 0b0000_0001) > 0;
                           SyncWithChannel2 = (i & 0b0000_0010) > 0;
                           SyncWithChannel3 = (i & 0b0000_0100) > 0;
                       });

        wrapper.AsByte(() => (byte)AutosamplerPosition,
                       position => AutosamplerPosition = (AutosamplerPosition)position);


        wrapper.AsByte(() => Valve,
                       b => Valve = b);


        wrapper.AsByte(() => (byte)Inlet,
                       b => Inlet = (InletPosition)b);

        wrapper.AsByte(() => Column,
                       b => Column = b);


        wrapper.AsByte(() => (byte)DetectorPosition,
                       b => DetectorPosition = (DetectorPosition)b);


        wrapper.AsByte(() => AuxHeating,
                       b => AuxHeating = b);

        wrapper.AsByte(() => AuxEpc,
                       b => AuxEpc = b);


        // B9, B10 and B11 are the bytes at positions 9, 10 and 11, passed through unchanged.
        wrapper.AsByte(() => B9,
                       b => B9 = b);

        wrapper.AsByte(() => B10,
                       b => B10 = b);

        wrapper.AsByte(() => B11,
                       b => B11 = b);

        // Updated fires only after a read, when every field above has been assigned.
        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    public int ChannelNumber
    {
        get => _channelNumber;
        set => SetProperty(ref _channelNumber, value, ChannelNumberPropertyName);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
    }


    public bool SyncWithChannel1
    {
        get => _syncWithChannel1;
        set => SetProperty(ref _syncWithChannel1, value, SyncWithChannel1PropertyName);
    }

    public bool SyncWithChannel2
    {
        get => _syncWithChannel2;
        set => SetProperty(ref _syncWithChannel2, value, SyncWithChannel2PropertyName);
    }

    public bool SyncWithChannel3
    {
        get => _syncWithChannel3;
        set => SetProperty(ref _syncWithChannel3, value, SyncWithChannel3PropertyName);
    }

    public AutosamplerPosition AutosamplerPosition
    {
        get => _autosamplerPosition;
        set => SetProperty(ref _autosamplerPosition, value, AutosamplerPositionPropertyName);
    }

    public byte Valve
    {
        get => _valve;
        set => SetProperty(ref _valve, value, ValvePropertyName);
    }

    public InletPosition Inlet
    {
        get => _inlet;
        set => SetProperty(ref _inlet, value, InletPropertyName);
    }

    public byte Column
    {
        get => _column;
        set => SetProperty(ref _column, value, ColumnPropertyName);
    }

    public DetectorPosition DetectorPosition
    {
        get => _detectorPosition;
        set => SetProperty(ref _detectorPosition, value, DetectorPositionPropertyName);
    }

    public byte AuxHeating
    {
        get => _auxHeating;
        set => SetProperty(ref _auxHeating, value, AuxHeatingPropertyName);
    }

    public byte AuxEpc
    {
        get => _auxEpc;
        set => SetProperty(ref _auxEpc, value, AuxEpcPropertyName);
    }

    public byte B9
    {
        get => _b9;
        set => SetProperty(ref _b9, value, B9PropertyName);
    }

    public byte B10
    {
        get => _b10;
        set => SetProperty(ref _b10, value, B10PropertyName);
    }

    public byte B11
    {
        get => _b11;
        set => SetProperty(ref _b11, value, B11PropertyName);
    }

    /// <summary>
    /// Peeks at the first body byte for the channel and steps back one byte so the chosen packet's
    /// Serialize reads the body from its start. It then returns the first packet of this type in
    /// source with that channel, or null.
    /// </summary>
    public IPacket? SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        byte channel = 0;

        wrapper.AsByte(() => channel, b => channel = b);

        wrapper.Back(1);

        // Uses the same two-bit mask as Serialize, so a raw 6 (enabled, channel 2) selects the
        // instance with ChannelNumber 2.
        return source.OfType<ChannelConfigurationPacket>().FirstOrDefault(p => p.ChannelNumber == (channel & 0x03));
    }

    public bool IsEqualsWith(IPacket packet) => packet is ChannelConfigurationPacket channel && channel.ChannelNumber == ChannelNumber;

    private int _channelNumber;

    private bool _isEnabled;

    private bool _syncWithChannel1;

    private bool _syncWithChannel2;

    private bool _syncWithChannel3;

    private AutosamplerPosition _autosamplerPosition;

    private byte _valve;

    private InletPosition _inlet;

    private byte _column;

    private DetectorPosition _detectorPosition;

    private byte _auxHeating;

    private byte _auxEpc;

    private byte _b9;

    private byte _b10;

    private byte _b11;
}
