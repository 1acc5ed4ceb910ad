/*
 * Carries device service data: an identifier byte, two valve status flags and a 16-bit serial,
 * bound to Wrapper fields in that order by Serialize. Instrument reads Serial to build its hex
 * SerialNumber string and raises a change for it whenever this packet is deserialized.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

/// <summary>
/// Service information packet.
/// </summary>
public class InformPacket : NotifyPropertyChanged, IPacket, IBinarySerializable {
    private byte _id = 0x01;

    public void Serialize(Wrapper wrapper) {
        wrapper.AsByte(() => DeviceId,      deviceId => DeviceId = deviceId);
        wrapper.AsByte(() => ValveIStatus,  b => ValveIStatus = b);
        wrapper.AsByte(() => ValveIIStatus, b => ValveIIStatus = b);
        // Serial is a signed 16-bit field; Instrument formats its two bytes as hex rather than as
        // a number.
        wrapper.AsInt16(() => Serial,       serial => Serial = serial);
    }

    [ParamsModelPresenter.MeasuredParameter]
    public byte DeviceId {
        get => _deviceId;
        set => SetProperty(ref _deviceId, value);
    }

    [ParamsModelPresenter.MeasuredParameter]
    public bool ValveIStatus {
        get => _valveIStatus;
        set => SetProperty(ref _valveIStatus, value);
    }

    [ParamsModelPresenter.MeasuredParameter]
    public bool ValveIIStatus {
        get => _valveIIStatus;
        set => SetProperty(ref _valveIIStatus, value);
    }

    [ParamsModelPresenter.MeasuredParameter]
    public short Serial {
        get => _serial;
        set => SetProperty(ref _serial, value);
    }

    [ParamsModelPresenter.IgnoreParameter]
    public byte Id => _id;

    private byte _deviceId;
    private short _serial;
    private bool _valveIStatus;
    private bool _valveIIStatus;
}
