/*
 * Presents four byte settings of pump-level DiagnosticConfigPacket instances as assigned
 * parameters over the source array given to PacketBase. Each property reads through a
 * field-selecting lambda and writes through a lambda that stores the value.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

/// <summary>
/// The base type argument is spelled with global:: because, inside this namespace, the bare name
/// DiagnosticConfigPacket would resolve to this wrapper class instead of the Pump packet it wraps.
/// </summary>
public class DiagnosticConfigPacket : PacketBase<global::Rennodex.Panel.HPLC.Rennodex.Pump.DiagnosticConfigPacket>
{
    [AssignedParameter]
    public byte P_V_V
    {
        get => GetValue<byte>(packet => packet.P_V_V);
        set => SetValue<byte>((p, v) => p.P_V_V = v, value);
    }

    [AssignedParameter]
    public byte P_XII_V
    {
        get => GetValue<byte>(packet => packet.P_XII_V);
        set => SetValue<byte>((p, v) => p.P_XII_V = v, value);
    }

    [AssignedParameter]
    public byte P_XXIV_Vmot
    {
        get => GetValue<byte>(packet => packet.P_XXIV_Vmot);
        set => SetValue<byte>((p, v) => p.P_XXIV_Vmot = v, value);
    }

    [AssignedParameter]
    public byte PressureSensor
    {
        get => GetValue<byte>(packet => packet.PressureSensor);
        set => SetValue<byte>((p, v) => p.PressureSensor = v, value);
    }

    public DiagnosticConfigPacket(global::Rennodex.Panel.HPLC.Rennodex.Pump.DiagnosticConfigPacket[] source) : base(source)
    {
    }
}
