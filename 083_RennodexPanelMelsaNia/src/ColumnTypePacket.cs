namespace Rennodex.Panel.MelsaNia;

using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

/// <summary>
/// Column type data, keyed by its first byte, ColumnNumber, through IExtraIdPacket.
/// </summary>
internal class ColumnTypePacket : PacketBase, IExtraIdPacket
{
    #region P

    /// <summary>
    /// P byte value.
    /// </summary>
    protected override byte P => 0x08;

    #endregion

    #region C

    /// <summary>
    /// C byte value.
    /// </summary>
    protected override byte C => 0x24;

    #endregion

    /// <summary>
    /// Serializes properties to specified <see cref="Wrapper"/> instance.
    /// </summary>
    /// <param name="wrapper">The <see cref="Wrapper"/> instance.</param>
    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => this.ColumnNumber, b => this.ColumnNumber = b);
        wrapper.AsByte(() => this.ColumnGroupNo, b => this.ColumnGroupNo = b);
        // Film thickness is sent as hundredths in a UInt16. Example: 0.25 is sent as 25.
        wrapper.AsUInt16(() => this.ColumnFilmThickness * 100, d => this.ColumnFilmThickness = d / 100.0);
        // Length is sent as thousandths in a UInt32. Example: 30 is sent as 30000.
        wrapper.AsUInt32(() => this.ColumnLength * 1000, d => this.ColumnLength = d / 1000.0);
        // ColumnId is a double property, but it is carried on the wire as a UInt32.
        wrapper.AsUInt32(() => this.ColumnId, d => this.ColumnId = d);

        // Updated is raised only after the whole payload has been read.
        if (wrapper is ReaderWrapper)
        {
            this.RaiseUpdated();
        }
    }

    #region Properties

    /// <summary>
    /// ColumnNumber property name.
    /// </summary>
    public const string ColumnNumberPropertyName = "ColumnNumber";

    private byte _columnNumber;

    /// <summary>
    /// ColumnNumber property.
    /// </summary>
    /// <value>
    /// The ColumnNumber property gets or sets the value of the _columnNumber field.
    /// </value>
    public byte ColumnNumber
    {
        get => this._columnNumber;
        set => this.SetProperty(ref this._columnNumber, value, ColumnNumberPropertyName);
    }

    /// <summary>
    /// ColumnGroupNo property name.
    /// </summary>
    public const string ColumnGroupNoPropertyName = "ColumnGroupNo";

    private byte _columnGroupNo;

    /// <summary>
    /// ColumnGroupNo property.
    /// </summary>
    /// <value>
    /// The ColumnGroupNo property gets or sets the value of the _columnGroupNo field.
    /// </value>
    public byte ColumnGroupNo
    {
        get => this._columnGroupNo;
        set => this.SetProperty(ref this._columnGroupNo, value, ColumnGroupNoPropertyName);
    }

    /// <summary>
    /// ColumnFilmThickness property name.
    /// </summary>
    public const string ColumnFilmThicknessPropertyName = "ColumnFilmThickness";

    private double _columnFilmThickness;

    /// <summary>
    /// ColumnFilmThickness property.
    /// </summary>
    /// <value>
    /// The ColumnFilmThickness property gets or sets the value of the _columnFilmThickness field.
    /// </value>
    public double ColumnFilmThickness
    {
        get => this._columnFilmThickness;
        set => this.SetProperty(ref this._columnFilmThickness, value, ColumnFilmThicknessPropertyName);
    }

    /// <summary>
    /// ColumnLength property name.
    /// </summary>
    public const string ColumnLengthPropertyName = "ColumnLength";

    private double _columnLength;

    /// <summary>
    /// ColumnLength property.
    /// </summary>
    /// <value>
    /// The ColumnLength property gets or sets the value of the _columnLength field.
    /// </value>
    public double ColumnLength
    {
        get => this._columnLength;
        set => this.SetProperty(ref this._columnLength, value, ColumnLengthPropertyName);
    }

    /// <summary>
    /// ColumnId property name.
    /// </summary>
    public const string ColumnIdPropertyName = "ColumnId";

    private double _columnId;

    /// <summary>
    /// ColumnId property.
    /// </summary>
    /// <value>
    /// The ColumnId property gets or sets the value of the _columnId field.
    /// </value>
    public double ColumnId
    {
        get => this._columnId;
        set => this.SetProperty(ref this._columnId, value, ColumnIdPropertyName);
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
        // The ColumnNumber byte is peeked here, then the cursor is rewound so that Serialize
        // starts reading at the beginning of the payload again.
        byte number = 0;
        wrapper.AsByte(() => number, b => number = b);

        wrapper.Back(1);

        // Returns null when no packet with this column number is present in the collection.
        return source.OfType<ColumnTypePacket>().FirstOrDefault(p => p.ColumnNumber == number);
    }

    /// <summary>
    /// Check if packet is equals with this.
    /// </summary>
    /// <param name="packet">The packet to check.</param>
    /// <returns>Check result.</returns>
    public bool IsEqualsWith(IPacket packet)
    {
        // Identity is the column number only.
        return packet is ColumnTypePacket other && other.ColumnNumber == this.ColumnNumber;
    }
}
