/*
 * Describes one step of a valve program: step count, step index, time and valve position, bound to
 * Wrapper fields in that order by Serialize. ValveIModePacket and ValveIIModePacket differ only in
 * Id, and Instrument merges received steps into ValveIProgram or ValveIIProgram according to that
 * type.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public abstract class ValveModePacket : NotifyPropertyChanged, IPacket, IBinarySerializable {
    private byte _stepCount;
    private byte _stepNumber;
    private float _time;
    private byte _valvePosition;

    [ParamsModelPresenter.IgnoreParameter]
    public abstract byte Id { get; }

    public void Serialize(Wrapper wrapper) {
        wrapper.AsByte(() => StepCount, b => StepCount = b);
        wrapper.AsByte(() => StepNumber, b => StepNumber = b);
        // Time is sent as unsigned 32-bit hundredths, so 2.5 becomes 250. The position stays a raw
        // byte from 0 to 255, which Instrument casts from the float stored in the program list.
        wrapper.AsUInt32(() => Time * 100, f => Time = f / 100);
        wrapper.AsByte(() => ValvePosition, b => ValvePosition = b);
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
    public byte ValvePosition {
        get => _valvePosition;
        set => SetProperty(ref _valvePosition, value);
    }
}


public class ValveIModePacket : ValveModePacket {
    public override byte Id => _id;

    private byte _id = 0x05;
}

public class ValveIIModePacket : ValveModePacket {
    public override byte Id => _id;

    private byte _id = 0x06;
}
