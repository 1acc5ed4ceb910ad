/*
 * Packet 0xFA carries six diagnostic readings, two pressures and four supply voltages, as one
 * 12-byte block of unsigned 16-bit hundredths. Serialize moves the block as raw bytes. Only on a
 * read does it decode the block through a MemoryStream into the six properties in their field
 * order and then raise Updated. Each property reports its change under its own public name field.
 */
using System;
using System.IO;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

internal class VoltageDiagnosticsPacket : NotifyPropertyChanged, IPacket<byte>
{
    #region ID

    private const byte Id = 0xFA;

    #endregion


    #region Pressure1

    private double _pressure1;

    public double Pressure1
    {
        get { return _pressure1; }
        set { SetProperty(ref _pressure1, value, Pressure1PropertyName); }
    }

    public string Pressure1PropertyName = nameof(Pressure1);

    #endregion


    #region Pressure2

    private double _pressure2;

    public double Pressure2
    {
        get { return _pressure2; }
        set { SetProperty(ref _pressure2, value, Pressure2PropertyName); }
    }

    public string Pressure2PropertyName = nameof(Pressure2);

    #endregion


    #region V24

    private double _v24;

    public double V24
    {
        get { return _v24; }
        set { SetProperty(ref _v24, value, V24PropertyName); }
    }

    public string V24PropertyName = nameof(V24);

    #endregion


    #region V12

    private double _v12;

    public double V12
    {
        get { return _v12; }
        set { SetProperty(ref _v12, value, V12PropertyName); }
    }

    public string V12PropertyName = nameof(V12);

    #endregion


    #region V5

    private double _v5;

    public double V5
    {
        get { return _v5; }
        set { SetProperty(ref _v5, value, V5PropertyName); }
    }

    public string V5PropertyName = nameof(V5);

    #endregion


    #region V3

    private double _v3;

    public double V3
    {
        get { return _v3; }
        set { SetProperty(ref _v3, value, V3PropertyName); }
    }

    public string V3PropertyName = nameof(V3);

    #endregion


    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // The buffer length fixes the block at six 16-bit values; on a write pass, this newly
        // allocated array is what the getter hands out.
        var data = new byte[12];

        // The setter replaces data with the bytes read, so the decoding below works on the
        // received block.
        wrapper.AsBytes(12, () => data, bytes => data = bytes);

        // Decoding is skipped when writing.
        if (wrapper is ReaderWrapper)
        using (var ms = new MemoryStream(data))
        {
            // Each value is divided by 100, e.g. a raw 2400 becomes 24.00. The properties are
            // reassigned only when reading.
            Pressure1 = StreamHelper.ReadUInt16(ms) / 100d;
            // Read order matters: each ReadUInt16 advances the stream two bytes, so Pressure2
            // comes from bytes 2 and 3. Decoded values fall between 0 and 655.35.
            Pressure2 = StreamHelper.ReadUInt16(ms) / 100d;
            V24 = StreamHelper.ReadUInt16(ms) / 100d;
            V12 = StreamHelper.ReadUInt16(ms) / 100d;
            V5 = StreamHelper.ReadUInt16(ms) / 100d;
            V3 = StreamHelper.ReadUInt16(ms) / 100d;
        }

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }


    byte IPacket<byte>.Id => Id;

    /// <summary>
    /// Measured from this instance on every access rather than once per type.
    /// </summary>
    byte IPacket<byte>.MaxLength => this.Length();

    public event EventHandler? Updated;

    protected virtual void RaiseUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
