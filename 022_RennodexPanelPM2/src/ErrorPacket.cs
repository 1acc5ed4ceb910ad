/*
 * Decodes a three-byte device error report and turns it into display text. Serialize binds the
 * device code, error code and an additional byte in that wire order. GetError then picks the enum
 * type that matches the device and casts the raw error byte to it, and GetErrorText renders it.
 * When the device or code is not recognised, it falls back to a formatted message that carries
 * both raw values.
 */
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class ErrorPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 73;
    private static readonly byte MaxLength = new Lazy<byte>(() => new ErrorPacket().Length()).Value;
    
    private byte _errorCode;
    private ErrorDeviceCode _deviceCode;
    private byte _additional;

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        // The wire order is device, error, additional, which differs from the order of the
        // properties below.
        wrapper.AsByte(() => DeviceCode, code => DeviceCode = code);
        wrapper.AsByte(() => ErrorCode, error => ErrorCode = error);
        wrapper.AsByte(() => Additional, b => Additional = b);
        
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }
    
    /// <inheritdoc />
    public event EventHandler? Updated;

    public byte ErrorCode
    {
        get => _errorCode;
        set => SetProperty(ref _errorCode, value);
    }

    public ErrorDeviceCode DeviceCode
    { 
        get => _deviceCode;
        set => SetProperty(ref _deviceCode, value);
    }

    public byte Additional
    {
        get => _additional;
        set => SetProperty(ref _additional, value);
    }

    public string GetError()
    {
        // Several device codes share one enum type. The error byte is read through the type chosen
        // by DeviceCode, so one byte can give different text for different devices.
        switch (DeviceCode)
        {
            case ErrorDeviceCode.As1:
            case ErrorDeviceCode.As2:
                return GetErrorText((AsError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.SamplingValve1:
            case ErrorDeviceCode.SamplingValve2:
                return GetErrorText((SamplingValveError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.FlashCard:
                return GetErrorText((FlashError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.As2Mp1:
            case ErrorDeviceCode.As2Mp2:
                return GetErrorText((AsError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.Vaqlves:
                return GetErrorText((ValvesError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.StreamValve:
                return GetErrorText((StreamValveError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.As2M2:
                return GetErrorText((AsError)ErrorCode, DeviceCode);
            case ErrorDeviceCode.Chromatograph:
                // Only chromatograph code 7 appends Additional. With Additional 12, the result is
                // the enum text, a space, then 12.
                return ErrorCode == 7 
                    ? (string.Format("{0} {1}", GetErrorText((ChromatographError)ErrorCode, DeviceCode), Additional))
                    : (GetErrorText((ChromatographError)ErrorCode, DeviceCode));
            default:
                // This path covers device codes with no case above, and it formats the raw error
                // byte and device.
                return string.Format("Неизвестная ошибка {0}, устройтва {1}", ErrorCode, DeviceCode);
        }
    }

    private static string GetErrorText(Enum @enum, ErrorDeviceCode device)
    {
        // Enum.IsDefined catches bytes with no named member, so a cast value such as 200 yields
        // the fallback message instead of a bare number.
        if (!Enum.IsDefined(@enum.GetType(), @enum))
            return string.Format("Неизвестная ошибка {0}, устройтва {1}", @enum, device);

        // TypeDescriptor returns the enum's TypeConverter, so a converter attribute on the enum
        // can supply the text. Without one, the member name is returned.
        var converter = TypeDescriptor.GetConverter(@enum.GetType());
        return converter.ConvertToString(@enum)!;
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
