/*
 * Exchanges one item of the device's identity: a request-code byte followed by a fixed eleven-byte
 * text block. When decoding, the code selects which string property receives the block, decoded as
 * ASCII, and Updated is raised afterwards. When encoding, the block is a fresh zeroed array, so
 * only the code carries information.
 */
using System;
using System.Text;

using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class GcIdentityInformationPacket : PacketBase
{
    public string RequestCodePropertyName = nameof(RequestCode);

    public string GCInformationPropertyName = nameof(GCInformation);

    public string ManufacturerPropertyName = nameof(Manufacturer);

    public string FirmwareVersionPropertyName = nameof(FirmwareVersion);

    public string GCSerrialPropertyName = nameof(GCSerrial);


    protected override byte M => 0x72;

    protected override byte P => 0x00;

    protected override byte C => 0x86;

    public override void Serialize(Wrapper wrapper)
    {
        var bytes = new byte[11];

        wrapper.AsByte(() => (byte)RequestCode,
                       code => RequestCode = (GcIdentityRequestCode)code);

        wrapper.AsBytes(bytes.Length,
                        () => bytes,
                        b => bytes = b);

        // Codes outside the five handled ones throw ArgumentOutOfRangeException before
        // RaiseUpdated, so no Updated event follows them. RequestAllIdentityInformation stores
        // nothing but still raises Updated.
        if (wrapper is ReaderWrapper)
        {
            switch (RequestCode)
            {
                case GcIdentityRequestCode.GCType:
                    GCInformation = GetString(bytes);
                    break;

                case GcIdentityRequestCode.Manufacturer:
                    Manufacturer = GetString(bytes);
                    break;

                case GcIdentityRequestCode.FirmwareVersion:
                    FirmwareVersion = GetString(bytes);
                    break;

                case GcIdentityRequestCode.GCSerialNumber:
                    GCSerrial = GetString(bytes);
                    break;

                case GcIdentityRequestCode.RequestAllIdentityInformation:
                    break;

                default: throw new ArgumentOutOfRangeException();
            }

            RaiseUpdated();
        }
    }

    /// <summary>
    /// Every byte is kept, so the string has one character per byte with any padding included;
    /// bytes above 0x7F come out as '?' under the ASCII encoding.
    /// </summary>
    private static string GetString(byte[] source) => Encoding.ASCII.GetString(source);

    public GcIdentityRequestCode RequestCode
    {
        get => _requestCode;
        set => SetProperty(ref _requestCode, value, RequestCodePropertyName);
    }

    public string GCInformation
    {
        get => _gcInformation;
        set => SetProperty(ref _gcInformation, value, GCInformationPropertyName);
    }

    public string Manufacturer
    {
        get => _manufacturer;
        set => SetProperty(ref _manufacturer, value, ManufacturerPropertyName);
    }

    public string FirmwareVersion
    {
        get => _firmwareVersion;
        set => SetProperty(ref _firmwareVersion, value, FirmwareVersionPropertyName);
    }

    public string GCSerrial
    {
        get => _gcSerrial;
        set => SetProperty(ref _gcSerrial, value, GCSerrialPropertyName);
    }


    private GcIdentityRequestCode _requestCode;

    private string _gcInformation;

    private string _manufacturer;

    private string _firmwareVersion;

    private string _gcSerrial;
}
