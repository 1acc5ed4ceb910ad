/*
 * Holds a second part of an autosampler method (a delay, two dwell times, injection mode, three
 * speeds and two volumes) and maps it to and from a packet body in Serialize. Single-byte fields
 * come first, the three speeds share one byte as bit flags, one byte is skipped, and the two
 * volumes close the body as 16-bit values scaled by ten. As in the other autosampler packets,
 * SelectPacket reads the leading autosampler byte and steps back so the chosen instance's
 * Serialize reads the whole body.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

public class AsMethodSetup24 : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutoSamplerPropertyName = "Autosampler";

    private AutoSamplerNumber _autosampler;

    public const string MethodNumberPropertyName = "MethodNumber";

    private byte _methodNumber;

    public const string ViscosityDelayTimePropertyName = "ViscosityDelayTime";

    private byte _viscosityDelayTime;

    public const string PreInjectionDwellPropertyName = "PreInjectionDwell";

    private byte _preInjectionDwell;

    public const string PostInjectionDwellPropertyName = "PostInjectionDwell";

    private byte _postInjectionDwell;

    public const string InjectionModePropertyName = "InjectionMode";

    private InjectionMode _injectionMode;

    public const string AspiratingSpeedPropertyName = "AspiratingSpeed";

    private Speed _aspiratingSpeed;

    public const string InjectionSpeedPropertyName = "InjectionSpeed";

    private Speed _injectionSpeed;

    public const string PlungerSpeedPropertyName = "PlungerSpeed";

    private Speed _plungerSpeed;

    public const string L2VolumePropertyName = "L2Volume";

    private double _l2Volume;

    public const string L3VolumePropertyName = "L3Volume";

    private double _l3Volume;

    protected override byte P => 11;
    protected override byte C => 36;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte)Autosampler,
            b => Autosampler = (AutoSamplerNumber)b);
        wrapper.AsByte(() => MethodNumber,
            b => MethodNumber = b);
        wrapper.AsByte(() => ViscosityDelayTime,
            b => ViscosityDelayTime = b);
        wrapper.AsByte(() => PreInjectionDwell,
            b => PreInjectionDwell = b);
        wrapper.AsByte(() => PostInjectionDwell,
            b => PostInjectionDwell = b);
        wrapper.AsByte(() => (byte)InjectionMode,
            b => InjectionMode = (InjectionMode)b);
        // Packs the speeds into the low three bits: aspirating in bit 0, injection in bit 1,
        // plunger in bit 2. With aspirating 1, injection 0 and plunger 1, the byte is 1 | 0 | 4 =
        // 5.
        wrapper.AsByte(() => ((byte)AspiratingSpeed) | ((byte)InjectionSpeed << 1) | ((byte)PlungerSpeed << 2),
            b =>
            {
                // Each bit is tested on its own, so reading 5 gives aspirating 1, injection 0 and
                // plunger 1, and any bits above bit 2 are ignored.
                AspiratingSpeed = (Speed)((b & 0x01) == 0x01 ? 1 : 0);
                InjectionSpeed = (Speed)((b & 0x02) == 0x02 ? 1 : 0);
                PlungerSpeed = (Speed)((b & 0x04) == 0x04 ? 1 : 0);
            });
        // Keeps the two volume fields at their fixed offsets after the flag byte; the skipped byte
        // feeds no property.
        wrapper.Skip(1);
        // Volumes travel in tenths: an L2 volume of 12.5 is handed to AsUInt16 as 125, and the
        // read side divides the received value by ten.
        wrapper.AsUInt16(() => L2Volume * 10, b => L2Volume = b / 10);
        wrapper.AsUInt16(() => L3Volume * 10, b => L3Volume = b / 10);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public AutoSamplerNumber Autosampler
    {
        get => _autosampler;
        set => SetProperty(ref _autosampler, value);
    }

    public byte MethodNumber
    {
        get => _methodNumber;
        set => SetProperty(ref _methodNumber, value);
    }

    public byte ViscosityDelayTime
    {
        get => _viscosityDelayTime;
        set => SetProperty(ref _viscosityDelayTime, value);
    }

    public byte PreInjectionDwell
    {
        get => _preInjectionDwell;
        set => SetProperty(ref _preInjectionDwell, value);
    }

    public byte PostInjectionDwell
    {
        get => _postInjectionDwell;
        set => SetProperty(ref _postInjectionDwell, value);
    }

    public InjectionMode InjectionMode
    {
        get => _injectionMode;
        set => SetProperty(ref _injectionMode, value);
    }

    public Speed AspiratingSpeed
    {
        get => _aspiratingSpeed;
        set => SetProperty(ref _aspiratingSpeed, value);
    }

    public Speed InjectionSpeed
    {
        get => _injectionSpeed;
        set => SetProperty(ref _injectionSpeed, value);
    }

    public Speed PlungerSpeed
    {
        get => _plungerSpeed;
        set => SetProperty(ref _plungerSpeed, value);
    }

    public double L2Volume
    {
        get => _l2Volume;
        set => SetProperty(ref _l2Volume, value);
    }

    public double L3Volume
    {
        get => _l3Volume;
        set => SetProperty(ref _l3Volume, value);
    }

    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        AutoSamplerNumber an = AutoSamplerNumber.Front;
        wrapper.AsByte<byte>(() => 0, b => an = (AutoSamplerNumber)b);
        // Only the autosampler byte decides the match, so the held instance is chosen whatever
        // method number the body carries.
        wrapper.Back(1);
        return source.OfType<AsMethodSetup24>().FirstOrDefault(p => p.Autosampler == an);
    }
}
