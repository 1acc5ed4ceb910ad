namespace Rennodex.Panel.MelsaNia;

using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

/// <summary>
/// Maps one column to its inlet, its detector and its outlet pressure mode. Packets are keyed by
/// the column byte.
/// </summary>
internal class ColumnConnectngSetupPacket : PacketBase, IExtraIdPacket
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
    protected override byte C => 0x25;

    #endregion

    /// <summary>
    /// Serializes properties to specified <see cref="Wrapper"/> instance.
    /// </summary>
    /// <param name="wrapper">The <see cref="Wrapper"/> instance.</param>
    public override void Serialize(Wrapper wrapper)
    {
        // Column must stay the first byte, because SelectPacket reads offset 0 as the key.
        wrapper.AsByte(() => this.Column, b => this.Column = b);
        // Each enum is cast straight to one byte, so its values must fit between 0 and 255.
        wrapper.AsByte(() => (byte)this.Inlet, b => this.Inlet = (InletPosition)b);
        wrapper.AsByte(() => (byte)this.Detector, b => this.Detector = (DetectorPosition)b);
        wrapper.AsByte(() => (byte)this.ColumnOutletPressure, b => this.ColumnOutletPressure = (ColumnOutletPressure)b);
        // Eight bytes are skipped at the end to keep the payload length fixed.
        wrapper.Skip(8);

        // Updated is raised only when reading, after all the fields have been set.
        if (wrapper is ReaderWrapper)
        {
            this.RaiseUpdated();
        }
    }

    #region Properties

    /// <summary>
    /// Column property name.
    /// </summary>
    public const string ColumnPropertyName = "Column";

    private byte _column;

    /// <summary>
    /// Column property.
    /// </summary>
    /// <value>
    /// The Column property gets or sets the value of the _column field.
    /// </value>
    public byte Column
    {
        get => this._column;
        set => this.SetProperty(ref this._column, value, ColumnPropertyName);
    }

    /// <summary>
    /// Inlet property name.
    /// </summary>
    public const string InletPropertyName = "Inlet";

    private InletPosition _inlet;

    /// <summary>
    /// Inlet property.
    /// </summary>
    /// <value>
    /// The Inlet property gets or sets the value of the _inlet field.
    /// </value>
    public InletPosition Inlet
    {
        get => this._inlet;
        set => this.SetProperty(ref this._inlet, value, InletPropertyName);
    }

    /// <summary>
    /// Detector property name.
    /// </summary>
    public const string DetectorPropertyName = "Detector";

    private DetectorPosition _detector;

    /// <summary>
    /// Detector property.
    /// </summary>
    /// <value>
    /// The Detector property gets or sets the value of the _detector field.
    /// </value>
    public DetectorPosition Detector
    {
        get => this._detector;
        set => this.SetProperty(ref this._detector, value, DetectorPropertyName);
    }

    /// <summary>
    /// ColumnOutletPressure property name.
    /// </summary>
    public const string ColumnOutletPressurePropertyName = "ColumnOutletPressure";

    private ColumnOutletPressure _columnOutletPressure;

    /// <summary>
    /// ColumnOutletPressure property.
    /// </summary>
    /// <value>
    /// The ColumnOutletPressure property gets or sets the value of the _columnOutletPressure field.
    /// </value>
    public ColumnOutletPressure ColumnOutletPressure
    {
        get => this._columnOutletPressure;
        set => this.SetProperty(ref this._columnOutletPressure, value, ColumnOutletPressurePropertyName);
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
        // The column byte is peeked here, then the cursor is rewound so that Serialize can read
        // the whole payload from the start.
        byte number = 0;
        wrapper.AsByte(() => number, b => number = b);

        wrapper.Back(1);

        // Returns null when no packet with this column is present in the collection.
        return source.OfType<ColumnConnectngSetupPacket>().FirstOrDefault(p => p.Column == number);
    }

    /// <summary>
    /// Check if packet is equals with this.
    /// </summary>
    /// <param name="packet">The packet to check.</param>
    /// <returns>Check result.</returns>
    public bool IsEqualsWith(IPacket packet)
    {
        return packet is ColumnConnectngSetupPacket other && other.Column == this.Column;
    }
}
