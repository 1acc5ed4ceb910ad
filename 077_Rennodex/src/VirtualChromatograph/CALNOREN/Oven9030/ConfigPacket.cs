/*
 * Holds the oven's upper and lower temperature limits and its leak-check flag as one binary
 * packet. Serialize maps each property onto the wrapper through a getter/setter pair, so the same
 * method both writes the values out and reads them back in. The byte layout is simply the order of
 * the three calls: two singles, then one byte.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030;

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Wrapper = Rennodex.Panel.HPLC.Calnoren.Helpers.Wrapper;
using IBinarySerializable = Rennodex.Panel.HPLC.Calnoren.Helpers.IBinarySerializable;

public class ConfigPacket : NotifyPropertyChanged,
                            IPacket
{
    /// <summary>
    /// Computed once per type, on first access, by measuring a fresh default instance, so the
    /// result never depends on this instance's values.
    /// </summary>
    private static readonly Lazy<long> MaxLength = new(() => new ConfigPacket().Length());

    private readonly string _id;
    private float _maxTemperature;
    private float _minTemperature;
    private bool _leakCheck;

    public ConfigPacket(string id = nameof(ConfigPacket))
    {
        _id = id;
    }

    uint IPacket.Code => 0x0009_0001;
    long IPacket.MaxLength => MaxLength.Value;
    public event Action<IPacket>? Updated;
    string IComposite.Id => _id;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // No Seek is used here, so each field follows the one before it; reordering these calls
        // changes the layout on the wire.
        wrapper.AsSingle(() => MaxTemperature,
                         v => MaxTemperature = v);
        wrapper.AsSingle(() => MinTemperature,
                         v => MinTemperature = v);
        wrapper.AsByte(() => LeakCheck,
                       v => LeakCheck = v);
    }

    [AssignedParameter]
    public float MaxTemperature
    {
        get => _maxTemperature;
        set => SetProperty(ref _maxTemperature, value);
    }

    [AssignedParameter]
    public float MinTemperature
    {
        get => _minTemperature;
        set => SetProperty(ref _minTemperature, value);
    }

    [AssignedParameter]
    public bool LeakCheck
    {
        get => _leakCheck;
        set => SetProperty(ref _leakCheck, value);
    }
}
