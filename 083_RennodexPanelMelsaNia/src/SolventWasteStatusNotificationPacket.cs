namespace Rennodex.Panel.MelsaNia;

using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

/// <summary>
/// Solvent and waste bottle levels for one autosampler. Packets of this type are told apart by
/// their first byte, through IExtraIdPacket.
/// </summary>
public class SolventWasteStatusNotificationPacket : PacketBase, IExtraIdPacket
{
    /// <summary>
    /// Offset added to each level before it is stored in one byte. The level is scaled by ten and
    /// then shifted by this value.
    /// </summary>
    private const int Fs = 128;

    #region P

    /// <summary>
    /// P byte value.
    /// </summary>
    protected override byte P => 0x0b;

    #endregion

    #region C

    /// <summary>
    /// C byte value.
    /// </summary>
    protected override byte C => 0x84;

    #endregion

    /// <summary>
    /// Serializes properties to specified <see cref="Wrapper"/> instance.
    /// </summary>
    /// <param name="wrapper">The <see cref="Wrapper"/> instance.</param>
    public override void Serialize(Wrapper wrapper)
    {
        // The autosampler byte comes first, because SelectPacket peeks at it to find the matching
        // packet.
        wrapper.AsByte(() => (byte)this.AutoSampler, b => this.AutoSampler = (AutoSamplerNumber)b);
        // Each level is encoded as level * 10 + 128. Example: a level of 3.5 is sent as 163, and
        // 163 is read back as (163 - 128) / 10.0 = 3.5. On read the division is done in floating
        // point, so tenths are kept. Only levels in the range -12.8 to 12.7 fit in one byte.
        wrapper.AsByte(() => (this.A0 * 10) + Fs, b => this.A0 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.A1 * 10) + Fs, b => this.A1 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.A2 * 10) + Fs, b => this.A2 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.B0 * 10) + Fs, b => this.B0 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.B1 * 10) + Fs, b => this.B1 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.B2 * 10) + Fs, b => this.B2 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.W0 * 10) + Fs, b => this.W0 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.W1 * 10) + Fs, b => this.W1 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.W2 * 10) + Fs, b => this.W2 = (b - Fs) / 10.0);
        wrapper.AsByte(() => (this.W3 * 10) + Fs, b => this.W3 = (b - Fs) / 10.0);
        // One byte is skipped at the end to keep the payload length fixed.
        wrapper.Skip(1);

        if (wrapper is ReaderWrapper)
        {
            this.RaiseUpdated();
        }
    }

    #region Properties

    /// <summary>
    /// AutoSampler property name.
    /// </summary>
    public const string AutoSamplerPropertyName = "AutoSampler";

    private AutoSamplerNumber _autoSampler;

    /// <summary>
    /// AutoSampler property.
    /// </summary>
    /// <value>
    /// The AutoSampler property gets or sets the value of the _autoSampler field.
    /// </value>
    public AutoSamplerNumber AutoSampler
    {
        get => this._autoSampler;
        set => this.SetProperty(ref this._autoSampler, value, AutoSamplerPropertyName);
    }

    /// <summary>
    /// A0 property name.
    /// </summary>
    public const string A0PropertyName = "A0";

    private double _a0;

    /// <summary>
    /// A0 property.
    /// </summary>
    /// <value>
    /// The A0 property gets or sets the value of the _a0 field.
    /// </value>
    public double A0
    {
        get => this._a0;
        set => this.SetProperty(ref this._a0, value, A0PropertyName);
    }

    /// <summary>
    /// A1 property name.
    /// </summary>
    public const string A1PropertyName = "A1";

    private double _a1;

    /// <summary>
    /// A1 property.
    /// </summary>
    /// <value>
    /// The A1 property gets or sets the value of the _a1 field.
    /// </value>
    public double A1
    {
        get => this._a1;
        set => this.SetProperty(ref this._a1, value, A1PropertyName);
    }

    /// <summary>
    /// A2 property name.
    /// </summary>
    public const string A2PropertyName = "A2";

    private double _a2;

    /// <summary>
    /// A2 property.
    /// </summary>
    /// <value>
    /// The A2 property gets or sets the value of the _a2 field.
    /// </value>
    public double A2
    {
        get => this._a2;
        set => this.SetProperty(ref this._a2, value, A2PropertyName);
    }

    /// <summary>
    /// B0 property name.
    /// </summary>
    public const string B0PropertyName = "B0";

    private double _b0;

    /// <summary>
    /// B0 property.
    /// </summary>
    /// <value>
    /// The B0 property gets or sets the value of the _b0 field.
    /// </value>
    public double B0
    {
        get => this._b0;
        set => this.SetProperty(ref this._b0, value, B0PropertyName);
    }

    /// <summary>
    /// B1 property name.
    /// </summary>
    public const string B1PropertyName = "B1";

    private double _b1;

    /// <summary>
    /// B1 property.
    /// </summary>
    /// <value>
    /// The B1 property gets or sets the value of the _b1 field.
    /// </value>
    public double B1
    {
        get => this._b1;
        set => this.SetProperty(ref this._b1, value, B1PropertyName);
    }

    /// <summary>
    /// B2 property name.
    /// </summary>
    public const string B2PropertyName = "B2";

    private double _b2;

    /// <summary>
    /// B2 property.
    /// </summary>
    /// <value>
    /// The B2 property gets or sets the value of the _b2 field.
    /// </value>
    public double B2
    {
        get => this._b2;
        set => this.SetProperty(ref this._b2, value, B2PropertyName);
    }

    /// <summary>
    /// W0 property name.
    /// </summary>
    public const string W0PropertyName = "W0";

    private double _w0;

    /// <summary>
    /// W0 property.
    /// </summary>
    /// <value>
    /// The W0 property gets or sets the value of the _w0 field.
    /// </value>
    public double W0
    {
        get => this._w0;
        set => this.SetProperty(ref this._w0, value, W0PropertyName);
    }

    /// <summary>
    /// W1 property name.
    /// </summary>
    public const string W1PropertyName = "W1";

    private double _w1;

    /// <summary>
    /// W1 property.
    /// </summary>
    /// <value>
    /// The W1 property gets or sets the value of the _w1 field.
    /// </value>
    public double W1
    {
        get => this._w1;
        set => this.SetProperty(ref this._w1, value, W1PropertyName);
    }

    /// <summary>
    /// W2 property name.
    /// </summary>
    public const string W2PropertyName = "W2";

    private double _w2;

    /// <summary>
    /// W2 property.
    /// </summary>
    /// <value>
    /// The W2 property gets or sets the value of the _w2 field.
    /// </value>
    public double W2
    {
        get => this._w2;
        set => this.SetProperty(ref this._w2, value, W2PropertyName);
    }

    /// <summary>
    /// W3 property name.
    /// </summary>
    public const string W3PropertyName = "W3";

    private double _w3;

    /// <summary>
    /// W3 property.
    /// </summary>
    /// <value>
    /// The W3 property gets or sets the value of the _w3 field.
    /// </value>
    public double W3
    {
        get => this._w3;
        set => this.SetProperty(ref this._w3, value, W3PropertyName);
    }

    #endregion

    /// <summary>
    /// Selects packet from the collection.
    /// </summary>
    /// <param name="source">The colleciton.</param>
    /// <param name="wrapper">The sourse packet data wrapper.</param>
    /// <returns>Returns the packet from collection.</returns>
    public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
    {
        // Front is only an initial value. The reader overwrites it with the byte taken from the
        // wire.
        var autoSampler = AutoSamplerNumber.Front;
        wrapper.AsByte(() => 0, b => autoSampler = (AutoSamplerNumber)b);

        // The cursor is moved back over the peeked byte, so that Serialize later reads the
        // autosampler byte again from the start of the payload.
        wrapper.Back(1);

        // Returns null when no packet for this autosampler is present in the collection.
        return source.OfType<SolventWasteStatusNotificationPacket>().FirstOrDefault(p => p.AutoSampler == autoSampler);
    }

    /// <summary>
    /// Check if packet is equals with this.
    /// </summary>
    /// <param name="packet">The packet to check.</param>
    /// <returns>Check result.</returns>
    public bool IsEqualsWith(IPacket packet)
    {
        // Two packets count as equal when they have the same autosampler, whatever their levels
        // are.
        return packet is SolventWasteStatusNotificationPacket other && other.AutoSampler == this.AutoSampler;
    }
}
