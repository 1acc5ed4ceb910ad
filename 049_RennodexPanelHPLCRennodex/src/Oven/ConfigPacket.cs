/*
 * Holds the oven configuration exchanged with the device: a temperature range, two valve positions
 * and two on/off switches. Serialize binds each property to a Wrapper field through a getter and a
 * setter, scaling temperatures by 100. Every property stores its value through SetProperty from
 * NotifyPropertyChanged. Instrument sends this packet from RunConfig and RunMethod, and reads
 * SeparateTherm to decide whether radiator I's program is copied to radiator II.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public class ConfigPacket : NotifyPropertyChanged, IPacket, IBinarySerializable {
    /// <summary>
    /// Constant names of these two properties, for code that refers to them by name.
    /// </summary>
    public const string SeparateThermPropertyName  = nameof(SeparateTherm);
    public const string EnableDoorSensorPropertyName = nameof(EnableDoorSensor);

    private byte _id = 0x02;
    private float _minTemperature;
    private float _maxTemperature;
    private byte _valveIiPosition;
    private byte _valveIPosition;
    private bool _separateTherm;
    private bool _enableDoorSensor;

    /// <summary>
    /// The calls run in a fixed order, which sets the field sequence Wrapper handles. Temperatures
    /// travel as 16-bit unsigned hundredths: 37.5 is sent as 3750, and 3750 read back becomes 37.5.
    /// </summary>
    public void Serialize(Wrapper wrapper) {
        wrapper.AsUInt16(() => MinTemperature * 100, f => MinTemperature = f / 100);
        wrapper.AsUInt16(() => MaxTemperature * 100, f => MaxTemperature = f / 100);
        wrapper.AsByte(() => ValveIPosition,         b => ValveIPosition = b);
        wrapper.AsByte(() => ValveIIPosition,        b => ValveIIPosition = b);
        // Booleans go out as 1 or 0. An incoming byte above 1 is dropped and the current value
        // kept, so 0 clears the flag, 1 sets it and 2 leaves it unchanged.
        wrapper.AsByte(() => SeparateTherm ? 1 : 0,  b => {
                           if (b > 1) {
                               return;
                           }

                           SeparateTherm = b > 0;
                       });

        wrapper.AsByte(() => EnableDoorSensor ? 1 : 0, b =>
                                                       {
                                                           if (b > 1) {
                                                               return;
                                                           }

                                                           EnableDoorSensor = b > 0;
                                                       });
    }


    [ParamsModelPresenter.IgnoreParameter]
    public byte Id => _id;

    [ParamsModelPresenter.AssignedParameter]
    public float MinTemperature {
        get => _minTemperature;
        set => SetProperty(ref _minTemperature, value);
    }

    [ParamsModelPresenter.AssignedParameter]
    public float MaxTemperature {
        get => _maxTemperature;
        set => SetProperty(ref _maxTemperature, value);
    }

    [ParamsModelPresenter.AssignedParameter]
    public byte ValveIPosition {
        get => _valveIPosition;
        set => SetProperty(ref _valveIPosition, value);
    }

    [ParamsModelPresenter.AssignedParameter]
    public byte ValveIIPosition {
        get => _valveIiPosition;
        set => SetProperty(ref _valveIiPosition, value);
    }

    [ParamsModelPresenter.AssignedParameter(Alias = "SeparateThermostating")]
    public bool SeparateTherm {
        get => _separateTherm;
        set => SetProperty(ref _separateTherm, value);
    }

    [ParamsModelPresenter.AssignedParameter(Alias = "EnableDoorSensor")]
    public bool EnableDoorSensor {
        get => _enableDoorSensor;
        set => SetProperty(ref _enableDoorSensor, value);
    }
}
