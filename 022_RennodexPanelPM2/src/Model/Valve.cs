/*
 * Binds one numbered valve to its slot in the ValvePacket for program and prelaunch, and to a pair
 * of open/closed flags in the ConfigPacket for its start position. Packet updates copy values into
 * the properties through the PropertyMapper. TransferMode writes the valve slot back and
 * TransferConfig writes the start-position flags back, each touching only its own packet.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class Valve : ValveBase, INamedDevice<byte>, IModeDevice<byte>, IConfigDevice
{
    private readonly StatePacket _statepacket;
    private readonly ConfigPacket _configPacket;
    private readonly ValvePacket _valvePacket;

    private const string Id = "Valve";

    private readonly PropertyMapper _mapper = new();

    public Valve(int number, IInstrument instrument, StatePacket statepacket, ConfigPacket configPacket, ValvePacket valvePacket)
    {
        Number = number;

        _statepacket = statepacket;
        _statepacket.Updated += PacketUpdated;

        _configPacket = configPacket;
        _configPacket.Updated += PacketUpdated;

        _valvePacket = valvePacket;

        // Valve 1 uses element 0 of the packet's Valves.
        var valve = valvePacket.Valves[number - 1];

        _mapper[_valvePacket].AddMap(
            v => SetProgram(v), GetProgramForPacket,
            v => valve.Times = v, () => valve.Times
            );
        _mapper[_valvePacket].AddMap(
            v => IsPrelaunch = v, () => IsPrelaunch,
            v => valve.Prelaunch = (ushort)(v == true ? 1 : 0), () => valve.Prelaunch > 0
            );

        // Only numbers 1 to 4 get a start-position map; any other number leaves StartPosition
        // unbound to the config packet.
        switch (number)
        {
            case 1:
                _mapper[_configPacket].AddMap(
                    v => StartPosition = v, () => StartPosition,
                    v =>
                    {
                        // Both flags are written so that exactly one is set for v >= 0: 0 sets
                        // Closed and clears Opened, and any positive value does the reverse.
                        // Reading back tests only Opened, so a start position of 2 comes back as
                        // 1.
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve1Closed, v == 0);
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve1Opened, v > 0);
                    },
                    () => _configPacket.Sign2.HasFlag(ConfigSign2.Valve1Opened) ? 1 : 0);
                break;
            case 2:
                _mapper[_configPacket].AddMap(
                    v => StartPosition = v, () => StartPosition,
                    v =>
                    {
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve2Closed, v == 0);
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve2Opened, v > 0);
                    },
                    () => _configPacket.Sign2.HasFlag(ConfigSign2.Valve2Opened) ? 1 : 0);
                break;
            case 3:
                _mapper[_configPacket].AddMap(
                    v => StartPosition = v, () => StartPosition,
                    v =>
                    {
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve3Closed, v == 0);
                        _configPacket.Sign2 = _configPacket.Sign2.SetFlag(ConfigSign2.Valve3Opened, v > 0);
                    },
                    () => _configPacket.Sign2.HasFlag(ConfigSign2.Valve3Opened) ? 1 : 0);
                break;
            case 4:
                _mapper[_configPacket].AddMap(
                    v => StartPosition = v, () => StartPosition,
                    v =>
                    {
                        // Valve 4's flags live in Sign3, not Sign2.
                        _configPacket.Sign3 = _configPacket.Sign3.SetFlag(ConfigSign3.Valve4Closed, v == 0);
                        _configPacket.Sign3 = _configPacket.Sign3.SetFlag(ConfigSign3.Valve4Opened, v > 0);
                    },
                    () => _configPacket.Sign3.HasFlag(ConfigSign3.Valve4Opened) ? 1 : 0);
                break;
        }

        _valvePacket.Updated += PacketUpdated;

        FlatParams = new FlatParams<byte>(this, instrument);
    }

    /// <summary>
    /// The sender picks the map set, so a config update refreshes only StartPosition.
    /// </summary>
    private void PacketUpdated(object sender, EventArgs e)
    {
        _mapper[sender].ToOwner();
    }

    /// <summary>
    /// Unsubscribes from all three packets the constructor subscribed to.
    /// </summary>
    public override void Dispose()
    {
        _statepacket.Updated -= PacketUpdated;
        _configPacket.Updated -= PacketUpdated;
        _valvePacket.Updated -= PacketUpdated;
    }

    public override IEnumerable<IPacket<byte>> Packets => null;
    /// <summary>
    /// The private constant shares the name Id, so the identifier is exposed only through the
    /// explicit INamedDevice&lt;byte&gt; implementation.
    /// </summary>
    string INamedDevice<byte>.Id => Id;

    public IEnumerable<IPacket<byte>> TransferMode()
    {
        _mapper[_valvePacket].ToMember();
        return Array.Empty<IPacket<byte>>();
    }
    /// <summary>
    /// Only the config map is pushed here, so this sets just this valve's Sign2 or Sign3 flags.
    /// </summary>
    void IConfigDevice.TransferConfig()
    {
        _mapper[_configPacket].ToMember();
    }
    public override FlatParams<byte> FlatParams { get; protected set; }
}
