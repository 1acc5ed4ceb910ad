/*
 * Binds one stream valve, numbered from 1, to its slot in a StreamValvePacket and to its three-bit
 * field in the StatePacket. Each packet's Updated event copies packet values into the valve's
 * properties through the PropertyMapper, and TransferMode copies the properties back into the
 * valve slot. Program, prelaunch, start position and the two times all live in the valve packet,
 * so the config transfer has nothing to do.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class StreamValve : ValveBase, INamedDevice<byte>, IModeDevice<byte>, IConfigDevice
{
    private readonly StatePacket _statepacket;
    private readonly StreamValvePacket _valvePacket;


    private const string ID = "StreamValve";
    public const string CurrentPositionPropertyName = "CurrentPosition";
    private int _currentPosition;
    public const string TurnOffTimePropertyName = "TurnOffTime";
    private double _turnOffTime;
    public const string WaitingTimePropertyName = "WaitingTime";
    private double _waitingTime;

    private readonly PropertyMapper _mapper = new();

    public StreamValve(int number, IInstrument instrument, StatePacket statepacket, StreamValvePacket valvePacket)
    {
        Number = number;

        _statepacket = statepacket;
        _statepacket.Updated += PacketUpdated;

        _valvePacket = valvePacket;

        // Valve 1 uses element 0, and every valve-packet map below reads and writes this captured
        // slot.
        var valve = valvePacket.StreamValves[number - 1];

        _mapper[_valvePacket].AddMap(
            v => SetProgram(v), GetProgramForPacket,
            v => valve.Times = v, () => valve.Times
            );
        // Prelaunch is stored as 1 or 0, and any nonzero value reads back as true.
        _mapper[_valvePacket].AddMap(
            v => IsPrelaunch = v, () => IsPrelaunch,
            v => valve.Prelaunch = (ushort)(v == true ? 1 : 0), () => valve.Prelaunch > 0
            );
        _mapper[_valvePacket].AddMap(
            v => StartPosition = v, () => StartPosition,
            i => valve.InitialPosition = (ushort)i, () => valve.InitialPosition
            );
        _mapper[_valvePacket].AddMap(
            v => TurnOffTime = v, () => TurnOffTime,
            d => valve.TurnOffTime = d, () => valve.TurnOffTime
            );
        _mapper[_valvePacket].AddMap(
            v => WaitingTime = v, () => WaitingTime,
            d => valve.WaitingTime = d, () => valve.WaitingTime
            );

        // Each valve takes three bits of the state word. Valve 2 has shift 3, so for Valves = 42
        // (0b101010) its position is (42 & 0b111000) >> 3 = 5.
        int shift = (number - 1) * 3;

        // This map works in one direction only: its member setter ignores the value and its owner
        // getter returns 0, so only ToOwner on a state update has any effect.
        _mapper[_statepacket].AddMap(
            v => CurrentPosition = (v & (0b111 << shift)) >> shift, () => 0,
            i => { }, () => (int)_statepacket.Valves
            );

        _valvePacket.Updated += PacketUpdated;

        FlatParams = new FlatParams<byte>(this, instrument);
    }

    [MeasuredParameter(Alias = CurrentPositionPropertyName)]
    public int CurrentPosition
    {
        get => _currentPosition;
        set
        {
            _currentPosition = value;
            RaisePropertyChanged(CurrentPositionPropertyName);
        }
    }

    /// <summary>
    /// The sender picks which packet's maps run, so a state update refreshes only CurrentPosition.
    /// </summary>
    private void PacketUpdated(object sender, EventArgs e)
    {
        _mapper[sender].ToOwner();
    }

    [AssignedParameter(Alias = TurnOffTimePropertyName)]
    public double TurnOffTime
    {
        get => _turnOffTime;
        set => SetProperty(ref _turnOffTime, value);
    }

    [AssignedParameter(Alias = WaitingTimePropertyName)]
    public double WaitingTime
    {
        get => _waitingTime;
        set => SetProperty(ref _waitingTime, value);
    }

    public override void Dispose()
    {
        _statepacket.Updated -= PacketUpdated;
        _valvePacket.Updated -= PacketUpdated;
    }

    public override IEnumerable<IPacket<byte>> Packets => null;
    public override FlatParams<byte> FlatParams { get; protected set; }

    /// <summary>
    /// Virtual so that a subclass can report its own identifier.
    /// </summary>
    public virtual string Id => ID;

    public IEnumerable<IPacket<byte>> TransferMode()
    {
        _mapper[_valvePacket].ToMember();
        return Array.Empty<IPacket<byte>>();
    }

    void IConfigDevice.TransferConfig()
    {
    }
}
