/*
 * Describes one step of a radiator program: step count, step index, time and temperature.
 * Serialize binds them to Wrapper fields in that order, scaling time and temperature by 100. The
 * two subclasses differ only in Id, and Instrument reuses one instance of each for every step it
 * sends or receives for that radiator.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public abstract class RadiatorModePacket : NotifyPropertyChanged, IPacket, IBinarySerializable {
    private byte _stepCount;
    private byte _stepNumber;
    private float _time;
    private float _temperature;
    [ParamsModelPresenter.IgnoreParameter]
    public abstract byte Id { get; }

    public void Serialize(Wrapper wrapper) {
        wrapper.AsByte(() => StepCount, b => StepCount = b);
        wrapper.AsByte(() => StepNumber, b => StepNumber = b);
        // Time goes as unsigned 32-bit hundredths, so 12.5 becomes 1250. Temperature goes as
        // signed 16-bit hundredths, so -5.25 becomes -525 and the range is about plus or minus
        // 327.67.
        wrapper.AsUInt32(() => Time * 100, f => Time = f / 100);
        wrapper.AsInt16(() => Temperature * 100, f => Temperature = f / 100);
    }

    [ParamsModelPresenter.IgnoreParameter]
    public byte StepCount {
        get => _stepCount;
        set => SetProperty(ref _stepCount, value);
    }

    [ParamsModelPresenter.IgnoreParameter]
    public byte StepNumber {
        get => _stepNumber;
        set => SetProperty(ref _stepNumber, value);
    }
    
    [ParamsModelPresenter.IgnoreParameter]
    public float Time {
        get => _time;
        set => SetProperty(ref _time, value);
    }
    
    [ParamsModelPresenter.IgnoreParameter]
    public float Temperature {
        get => _temperature;
        set => SetProperty(ref _temperature, value);
    }
}

public class RadiatorIModePacket : RadiatorModePacket {
    [ParamsModelPresenter.IgnoreParameter]
    public override byte Id => _id;

    private byte _id = 0x03;
}

public class RadiatorIIModePacket : RadiatorModePacket {
    [ParamsModelPresenter.IgnoreParameter]
    public override byte Id => _id;

    private byte _id = 0x04;
}
