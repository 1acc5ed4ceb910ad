/*
 * Exposes the same four byte fields as the diagnostic configuration wrapper, but over an array of
 * pump-level DiagnosticResultPacket instances. They are marked MeasuredParameter instead of
 * AssignedParameter, and reads and writes go through PacketBase's GetValue and SetValue with
 * field-selecting lambdas.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

public class DiagnosticResultPacketI : PacketBase<DiagnosticResultPacket>
{
    [MeasuredParameter]
    public byte P_V_V
    {
        get => GetValue<byte>(packet => packet.P_V_V);
        set => SetValue<byte>((p, v) => p.P_V_V = v, value);
    }

    [MeasuredParameter]
    public byte P_XII_V
    {
        get => GetValue<byte>(packet => packet.P_XII_V);
        set => SetValue<byte>((p, v) => p.P_XII_V = v, value);
    }

    [MeasuredParameter]
    public byte P_XXIV_Vmot
    {
        get => GetValue<byte>(packet => packet.P_XXIV_Vmot);
        set => SetValue<byte>((p, v) => p.P_XXIV_Vmot = v, value);
    }

    [MeasuredParameter]
    public byte PressureSensor
    {
        get => GetValue<byte>(packet => packet.PressureSensor);
        set => SetValue<byte>((p, v) => p.PressureSensor = v, value);
    }

    /// <summary>
    /// Passes the source array unchanged to PacketBase; nothing else is set up here.
    /// </summary>
    public DiagnosticResultPacketI(DiagnosticResultPacket[] source) : base(source)
    {
    }
}
