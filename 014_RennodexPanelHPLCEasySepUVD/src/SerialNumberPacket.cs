/*
 * Reads an eight-byte serial number field and decodes it as ASCII into SerialNumber.
 */
using System.Text;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class SerialNumberPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x57;

    public static string SerialNumberPropertyName = "SerialNumber";
    private string? _serialNumber = default;

    public void Serialize(Wrapper wrapper)
    {
        // The field is fixed at eight bytes, and any padding the device sends stays in the string,
        // since ASCII decoding keeps zero bytes as characters.
        var bytes = new byte[8];
        wrapper.AsBytes(bytes.Length, () => bytes, bytes1 => bytes = bytes1);
        SerialNumber = Encoding.ASCII.GetString(bytes);
    }

    public byte Id { get; set; }
    public byte MaxLength { get; set; }
    public event EventHandler? Updated;

    public string? SerialNumber
    {
        get => _serialNumber;
        set => SetProperty(ref _serialNumber, value, SerialNumberPropertyName);
    }
}
