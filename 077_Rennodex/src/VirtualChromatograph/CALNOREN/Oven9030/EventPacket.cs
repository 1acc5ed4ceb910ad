/*
 * Describes one program event of the oven: time, temperature, curve, two valve positions and a
 * mark output, packed one after another. Serialize walks the fields in order through the wrapper's
 * getter/setter pairs and logs the temperature. Only when the wrapper is a reader does it raise
 * Updated, so subscribers hear that fresh values arrived. SetupPacket embeds one instance as its
 * InitEvent and serializes it in its own layout.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030;

using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Wrapper = Rennodex.Panel.HPLC.Calnoren.Helpers.Wrapper;
using IBinarySerializable = Rennodex.Panel.HPLC.Calnoren.Helpers.IBinarySerializable;
using ReaderWrapper = Rennodex.Panel.HPLC.Calnoren.Helpers.ReaderWrapper;
using Rennodex.Panel.HPLC.Calnoren.Oven9030;

[Serializable]
public class EventPacket : NotifyPropertyChanged,
                           IPacket
{
    private static readonly Lazy<long> MaxLength = new(() => new EventPacket().Length());

    private readonly string _id;
    private float _time;
    private float _temperature;
    private byte _curve;
    private byte _valve1;
    private byte _valve2;
    private MarkOut _markOut;

    uint IPacket.Code => 0x0009_0003;
    long IPacket.MaxLength => MaxLength.Value;
    string IComposite.Id => _id;

    /// <summary>
    /// Public rather than an explicit interface member, so callers can serialize an event directly.
    /// The call order is the wire layout: 4 + 4 + 1 + 1 + 1 + 1 = 12 bytes, which matches the 0x08
    /// to 0x13 slot that SetupPacket reserves for its InitEvent.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsSingle(() => Time,
                         v => Time = v);
        wrapper.AsSingle(() => Temperature,
                         v => Temperature = v);
        wrapper.AsByte(() => Curve,
                       v => Curve = v);
        wrapper.AsByte(() => ValveI,
                       v => ValveI = v);
        wrapper.AsByte(() => ValveII,
                       v => ValveII = v);
        wrapper.AsByte(() => MarkOut,
                       v => MarkOut = v);
        // Runs on both reads and writes, and passes the wrapper itself as the first format
        // argument.
        EventsLogger.Info(this, "{0} Temperature = {1}", wrapper, Temperature);
        // Raised only after every field has been assigned, so a handler never sees a half-read
        // event; writing never raises it.
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public event Action<IPacket>? Updated;

    private void RaiseUpdated()
    {
        Updated?.Invoke(this);
    }

    public EventPacket(string id = nameof(EventPacket))
    {
        _id = id;
    }

    [AssignedParameter]
    public float Time
    {
        get => _time;
        set => SetProperty(ref _time, value);
    }

    [AssignedParameter]
    public float Temperature
    {
        get => _temperature;
        set => SetProperty(ref _temperature, value);
    }


    [AssignedParameter]
    public byte Curve
    {
        get => _curve;
        set => SetProperty(ref _curve, value);
    }

    /// <summary>
    ///     Положение крана I
    /// </summary>     
    [AssignedParameter]
    public byte ValveI
    {
        get => _valve1;
        set => SetProperty(ref _valve1, value);
    }

    /// <summary>
    ///     Положение крана II
    /// </summary>     
    [AssignedParameter]
    public byte ValveII
    {
        get => _valve2;
        set => SetProperty(ref _valve2, value);
    }

    [AssignedParameter]
    public MarkOut MarkOut
    {
        get => _markOut;
        set => SetProperty(ref _markOut, value);
    }
}
