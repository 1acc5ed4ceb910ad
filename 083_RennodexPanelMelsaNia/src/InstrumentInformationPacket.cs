/*
 * Describes the instrument's fitted hardware (detectors, inlet columns, valve and aux EPC counts,
 * autosamplers) as a twelve-byte body. It implements IPacket and IBinarySerializable directly
 * rather than through PacketBase, so it repeats that class's Updated event, RaiseUpdated helper
 * and explicit IPacket members, with M, P and C as private constants. Serialize fixes the layout
 * by call order and raises Updated after a read.
 */
using System;

using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

internal class InstrumentInformationPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
{
    /// <summary>
    /// Names handed to SetProperty for each property; they are public writable fields, so changing
    /// one changes what that setter reports.
    /// </summary>
    public string FrontDetectorPropertyName = nameof(FrontDetector);
    public string BackDetectorPropertyName = nameof(BackDetector);
    public string AuxDetectorPropertyName = nameof(AuxDetector);

    public string Inlet1ColumnPropertyName = nameof(Inlet1Column);
    public string Inlet2ColumnPropertyName = nameof(Inlet2Column);
    public string Inlet3ColumnPropertyName = nameof(Inlet3Column);

    public string ValveQuantityPropertyName = nameof(ValveQuantity);
    public string AuxEpcQuantityPropertyName = nameof(AuxEpcQuantity);

    public string Autosampler1PropertyName = nameof(Autosampler1);
    public string Autosampler2PropertyName = nameof(Autosampler2);

    public string B9PropertyName = nameof(B9);
    public string B10PropertyName = nameof(B10);

    public event EventHandler? Updated;

    /// <summary>
    /// Copying the delegate to a local first means a handler removed on another thread between the
    /// null check and the call cannot cause a NullReferenceException.
    /// </summary>
    protected virtual void RaiseUpdated()
    {
        var tmp = Updated;

        tmp?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Header bytes exposed only through the explicit IPacket members at the end of the class.
    /// </summary>
    private const byte M = 0x72;
    private const byte P = 0x00;
    private const byte C = 0x82;


    private DetectorType _frontDetector;

    private DetectorType _backDetector;

    private DetectorType _auxDetector;


    private ColumnType _inlet1Column;

    private ColumnType _inlet2Column;

    private ColumnType _inlet3Column;


    private byte _valveQuantity;

    private byte _auxEpcQuantity;


    private AutosamplerType _autosampler1;

    private AutosamplerType _autosampler2;


    private byte _b9;

    private byte _b10;

    /// <summary>
    /// Byte positions follow the call order: 0–2 detectors, 3–4 inlet 1 and 2 columns, 5 valve
    /// count, 6 aux EPC count, 7–8 autosamplers, 9 and 10 B9 and B10, and 11 inlet 3's column.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte)FrontDetector,
                       @byte => FrontDetector = (DetectorType)@byte);

        wrapper.AsByte(() => (byte)BackDetector,
                       @byte => BackDetector = (DetectorType)@byte);

        wrapper.AsByte(() => (byte)AuxDetector,
                       @byte => AuxDetector = (DetectorType)@byte);

        wrapper.AsByte(() => (byte)Inlet1Column,
                       @byte => Inlet1Column = (ColumnType)@byte);

        wrapper.AsByte(() => (byte)Inlet2Column,
                       @byte => Inlet2Column = (ColumnType)@byte);

        wrapper.AsByte(() => ValveQuantity,
                       @byte => ValveQuantity = @byte);

        wrapper.AsByte(() => AuxEpcQuantity,
                       @byte => AuxEpcQuantity = @byte);

        wrapper.AsByte(() => (byte)Autosampler1,
                       @byte => Autosampler1 = (AutosamplerType)@byte);

        wrapper.AsByte(() => (byte)Autosampler2,
                       @byte => Autosampler2 = (AutosamplerType)@byte);

        wrapper.AsByte(() => B9,
                       @byte => B9 = @byte);

        wrapper.AsByte(() => B10,
                       @byte => B10 = @byte);

        // Inlet 3's column comes last, after B9 and B10, not beside the other inlets; moving this
        // call would shift every field from that point on.
        wrapper.AsByte(() => (byte)Inlet3Column,
                       @byte => Inlet3Column = (ColumnType)@byte);


        // Writing never raises Updated; after a read it fires once, with every property already
        // set.
        if (wrapper is ReaderWrapper)
            RaiseUpdated();
    }

    public DetectorType FrontDetector
    {
        get => _frontDetector;
        set => SetProperty(ref _frontDetector, value, FrontDetectorPropertyName);
    }

    public DetectorType BackDetector
    {
        get => _backDetector;
        set => SetProperty(ref _backDetector, value, BackDetectorPropertyName);
    }

    public DetectorType AuxDetector
    {
        get => _auxDetector;
        set => SetProperty(ref _auxDetector, value, AuxDetectorPropertyName);
    }

    public ColumnType Inlet1Column
    {
        get => _inlet1Column;
        set => SetProperty(ref _inlet1Column, value, Inlet1ColumnPropertyName);
    }

    public ColumnType Inlet2Column
    {
        get => _inlet2Column;
        set => SetProperty(ref _inlet2Column, value, Inlet2ColumnPropertyName);
    }

    public ColumnType Inlet3Column
    {
        get => _inlet3Column;
        set => SetProperty(ref _inlet3Column, value, Inlet3ColumnPropertyName);
    }

    public byte ValveQuantity
    {
        get => _valveQuantity;
        set => SetProperty(ref _valveQuantity, value, ValveQuantityPropertyName);
    }

    public byte AuxEpcQuantity
    {
        get => _auxEpcQuantity;
        set => SetProperty(ref _auxEpcQuantity, value, AuxEpcQuantityPropertyName);
    }

    public AutosamplerType Autosampler1
    {
        get => _autosampler1;
        set => SetProperty(ref _autosampler1, value, Autosampler1PropertyName);
    }

    public AutosamplerType Autosampler2
    {
        get => _autosampler2;
        set => SetProperty(ref _autosampler2, value, Autosampler2PropertyName);
    }

    public byte B9
    {
        get => _b9;
        set => SetProperty(ref _b9, value, B9PropertyName);
    }

    public byte B10
    {
        get => _b10;
        set => SetProperty(ref _b10, value, B10PropertyName);
    }

    byte IPacket.M => M;

    byte IPacket.P => P;

    byte IPacket.C => C;

    /// <summary>
    /// MaxLength is computed by Length() on this instance rather than taken from a constant.
    /// </summary>
    byte IPacket.MaxLength => this.Length();
}
