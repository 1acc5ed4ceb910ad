/*
 * Defines message packets that a Wrapper turns into or out of a sequence of fields, plus a manager
 * that holds one instance of each packet. Every packet and helper type has one Serialize method
 * used in both directions: it hands the wrapper a getter and a setter for each field. When the
 * wrapper is a ReaderWrapper, the setters fill the object, arrays are sized from counts read just
 * before them, and an Updated event fires once all fields are in. The order of calls inside each
 * Serialize is the layout, so reading and writing agree only while both run the same sequence.
 * Packets are matched with IsEqualsWith on type, interface Id and UIId.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.MSD;

/// <summary>
/// Creates one long-lived instance of every packet type and exposes each both as a typed property
/// and through the shared Packets list.
/// </summary>
public class PacketsManager
{
    /// <summary>
    /// Holds the same objects as the typed properties, not copies, so a change made through either
    /// path is seen by the other.
    /// </summary>
    public List<IPacket<uint>> Packets { get; } = new List<IPacket<uint>>();

    public LayoutGridPacket LayoutGridPacket { get; } = new LayoutGridPacket();
    public GraphInitPacket GraphInitPacket { get; } = new GraphInitPacket();

    public GraphDataPacket GraphDataPacket { get; } = new GraphDataPacket();

    public TableInitPacket TableInitPacket { get; } = new TableInitPacket();

    public TableDataPacket TableDataPacket { get; } = new TableDataPacket();

    public ErrorPacket ErrorPacket { get; } = new ErrorPacket();
    public StorePacket StorePacket { get; } = new StorePacket();

    public RunPacket RunPacket { get; } = new RunPacket();
    public RunProgressPacket RunProgressPacket { get; } = new RunProgressPacket();
    public BaseCommandPacket BaseCommandPacket { get; } = new BaseCommandPacket();
    public BaseFloatPacket BaseFloatPacket { get; } = new BaseFloatPacket();
    public BaseRangePacket BaseRangePacket { get; } = new BaseRangePacket();
    public IonizationTypePacket IonizationTypePacket { get; } = new IonizationTypePacket();
    public IonizationPolarityPacket IonizationPolarityPacket { get; } = new IonizationPolarityPacket();
    public SimpleMethodPacket SimpleMethodPacket {get;} = new SimpleMethodPacket();
    public MethodPacket MethodPacket {get;} = new MethodPacket();
    public CanFilterPacket CanFilterPacket {get;} = new CanFilterPacket();
    public BaseStringPacket BaseStringPacket {get;} = new BaseStringPacket();
    public ScanPacket ScanPacket {get;} = new ScanPacket();
    public StatePacket StatePacket {get;} = new StatePacket();

    /// <summary>
    /// Fills Packets in declaration order, 20 entries with one per packet type; a new packet type
    /// needs both a property and an Add here to appear in the list.
    /// </summary>
    public PacketsManager()
    {
        Packets.Add(LayoutGridPacket);
        Packets.Add(GraphInitPacket);
        Packets.Add(GraphDataPacket);
        Packets.Add(TableInitPacket);
        Packets.Add(TableDataPacket);
        Packets.Add(ErrorPacket);
        Packets.Add(StorePacket);
        Packets.Add(RunPacket);
        Packets.Add(RunProgressPacket);
        Packets.Add(BaseCommandPacket);
        Packets.Add(BaseFloatPacket);
        Packets.Add(BaseRangePacket);
        Packets.Add(IonizationTypePacket);
        Packets.Add(IonizationPolarityPacket);
        Packets.Add(SimpleMethodPacket);
        Packets.Add(MethodPacket);
        Packets.Add(CanFilterPacket);
        Packets.Add(BaseStringPacket);
        Packets.Add(ScanPacket);
        Packets.Add(StatePacket);
    }
}

/// <summary>
/// Length-prefixed byte string that the packets embed for labels, headers, keys and table values.
/// </summary>
public class Str : NotifyPropertyChanged
{
    private byte[] _bytes = new byte[0];

    public byte[] Bytes
    {
        get => _bytes;
        set => SetProperty(ref _bytes, value);
    }

    /// <summary>
    /// Layout is a count followed by that many single bytes; for example, Bytes {0x41, 0x42} goes
    /// out as count 2, then 0x41, then 0x42.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        // When writing, the count comes from the current array; when reading, it starts at 0 and
        // the setter below replaces it with the value read.
        int countBytes = wrapper is ReaderWrapper ? 0 : Bytes.Length;
        wrapper.AsUInt32(() => countBytes, c => countBytes = c);

        // Reading allocates a fresh array of the read size; assigning through the property raises
        // one change notification, while the per-byte setters below fill the array in place
        // without further notifications.
        if (wrapper is ReaderWrapper)
        {
            Bytes = new byte [countBytes];
        }

        for (int i = 0; i < countBytes; i++)
        {
            // Copies the loop index so each lambda keeps its own position, even if the wrapper
            // calls the getter or setter after the loop has moved on.
            int sI = i;
            wrapper.AsByte(() => Bytes[sI], d => Bytes[sI] = d);
        }

        // Updated fires only after a read has completed, never after a write.
        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler Updated;
}

/// <summary>
/// Pair of doubles written as Min then Max; nothing here checks that Min is not greater than Max.
/// </summary>
public class Range : NotifyPropertyChanged
{
    private double _min;
    private double _max;

    public double Min
    {
        get => _min;
        set => SetProperty(ref _min, value);
    }

    public double Max
    {
        get => _max;
        set => SetProperty(ref _max, value);
    }

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsDouble(() => Min, d => Min = d);
        wrapper.AsDouble(() => Max, d => Max = d);
        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler Updated;
}

/// <summary>
/// Grid layout packet: a column value followed by a length-prefixed list of uint indexes.
/// </summary>
public class LayoutGridPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x1;

    /// <summary>
    /// The interface Id reports the UiId value (0x1 here), so the value IsEqualsWith compares is
    /// this per-type constant.
    /// </summary>
    uint IPacket<uint>.Id => UiId;
    /// <summary>
    /// Starts at the same constant but can be reassigned, which makes IsEqualsWith fail against an
    /// instance whose UIId differs.
    /// </summary>
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private uint _col = 0;

    public uint Col
    {
        get { return _col; }
        set { SetProperty(ref _col, value); }
    }

    private uint[] _indexes = new uint[0];

    public uint[] Indexes
    {
        get { return _indexes; }
        set { SetProperty(ref _indexes, value); }
    }

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Col, d => Col = d);
        // Same count-then-items pattern as Str: the writer sends Indexes.Length, and the reader
        // learns the count before allocating.
        int countIndexes = wrapper is ReaderWrapper ? 0 : Indexes.Length;
        wrapper.AsUInt32(() => countIndexes, c => countIndexes = c);

        if (wrapper is ReaderWrapper)
        {
          // Replacing the array on read means any reference to the old Indexes array held
          // elsewhere keeps the old values.
          Indexes = new uint[countIndexes];
        }
        for (int b = 0; b < countIndexes; b++)
        {
          int i = b;
          wrapper.AsUInt32(() => Indexes[i], d => Indexes[i] = d);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// True only for another LayoutGridPacket with the same interface Id and the same UIId; the
    /// field contents are not compared.
    /// </summary>
    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is LayoutGridPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}

/// <summary>
/// Graph setup packet: graph index, then X label, Y label and header, each as a Str, in that order.
/// </summary>
public class GraphInitPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x2;

    uint IPacket<uint>.Id => UiId;
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private uint _index;

    public uint Index
    {
        get { return _index; }
        set { SetProperty(ref _index, value); }
    }

    private Str _labelX = new Str();

    public Str LabelX
    {
        get { return _labelX; }
        set { SetProperty(ref _labelX, value); }
    }

    private Str _labelY = new Str();

    public Str LabelY
    {
        get { return _labelY; }
        set { SetProperty(ref _labelY, value); }
    }

    private Str _header = new Str();

    public Str Header
    {
        get { return _header; }
        set { SetProperty(ref _header, value); }
    }

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Index, d => Index = d);
        // A caller may have set a label to null; it is replaced with an empty Str, so a write then
        // sends count 0 instead of failing.
        if (LabelX == null)
        {
            LabelX = new Str();
        }

        LabelX.Serialize(wrapper);
        if (LabelY == null)
        {
            LabelY = new Str();
        }

        LabelY.Serialize(wrapper);
        if (Header == null)
        {
            Header = new Str();
        }

        Header.Serialize(wrapper);

        // Each nested Str has already raised its own Updated by this point, so the packet-level
        // event comes last.
        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is GraphInitPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}

/// <summary>
/// One plotted series: X values, Y values and point labels as three separately length-prefixed
/// arrays, followed by style byte, marker flag and colour.
/// </summary>
public class GraphSeq : NotifyPropertyChanged
{
    private double[] _xs = new double[0];

    public double[] Xs
    {
        get { return _xs; }
        set { SetProperty(ref _xs, value); }
    }

    private double[] _ys = new double[0];

    public double[] Ys
    {
        get { return _ys; }
        set { SetProperty(ref _ys, value); }
    }

    private Str[] _labels = new Str[0];

    public Str[] Labels
    {
        get { return _labels; }
        set { SetProperty(ref _labels, value); }
    }

    private byte _style = 0;

    public byte Style
    {
        get { return _style; }
        set { SetProperty(ref _style, value); }
    }

    private bool _markPoints = false;

    public bool MarkPoints
    {
        get { return _markPoints; }
        set { SetProperty(ref _markPoints, value); }
    }

    private uint _color = 0;

    public uint Color
    {
        get { return _color; }
        set { SetProperty(ref _color, value); }
    }

    /// <summary>
    /// Xs, Ys and Labels each carry their own count, so nothing here requires them to have equal
    /// lengths; a reader gets whatever sizes the writer sent.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        int countXs = wrapper is ReaderWrapper ? 0 : Xs.Length;
        wrapper.AsUInt32(() => countXs, c => countXs = c);
        if (wrapper is ReaderWrapper)
        {
            Xs = new double [countXs];
        }
        for (int i = 0; i < countXs; i++)
        {
            int sI = i;
            wrapper.AsDouble(() => Xs[sI], d => Xs[sI] = d);
        }

        int countYs = wrapper is ReaderWrapper ? 0 : Ys.Length;
        wrapper.AsUInt32(() => countYs, c => countYs = c);
        if (wrapper is ReaderWrapper)
        {
            Ys = new double [countYs];
        }
        for (int i = 0; i < countYs; i++)
        {
            int sI = i;
            wrapper.AsDouble(() => Ys[sI], d => Ys[sI] = d);
        }

        // On read, the new Str array holds only nulls, so the null check below creates each
        // element before it deserializes itself.
        int countLabels = wrapper is ReaderWrapper ? 0 : Labels.Length;
        wrapper.AsUInt32(() => countLabels, c => countLabels = c);
        if (wrapper is ReaderWrapper)
        {
            Labels = new Str [countLabels];
        }
        for (int i = 0; i < countLabels; i++)
        {
            int sI = i;
            if (Labels[sI] == null)
            {
                Labels[sI] = new Str();
            }

            Labels[sI].Serialize(wrapper);
        }

        wrapper.AsByte(() => Style, d => Style = d);
        // The flag travels as a byte, 1 for true and 0 for false; on read, any nonzero byte counts
        // as true, so 2 also gives true.
        wrapper.AsByte(() => MarkPoints ? 1 : 0, d => MarkPoints = d > 0);
        wrapper.AsUInt32(() => Color, d => Color = d);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler Updated;
}

/// <summary>
/// Graph data packet: target graph index, an Append flag, then a length-prefixed array of GraphSeq.
/// </summary>
public class GraphDataPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x3;

    uint IPacket<uint>.Id => UiId;
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private uint _index;

    public uint Index
    {
        get { return _index; }
        set { SetProperty(ref _index, value); }
    }

    private bool _append;

    public bool Append
    {
        get { return _append; }
        set { SetProperty(ref _append, value); }
    }

    private GraphSeq[] _seqs = new GraphSeq[0];

    public GraphSeq[] Seqs
    {
        get { return _seqs; }
        set { SetProperty(ref _seqs, value); }
    }

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Index, d => Index = d);
        // Encoded like MarkPoints: one byte, with any nonzero value read back as true.
        wrapper.AsByte(() => Append ? 1 : 0, d => Append = d > 0);
        int countSeqs = wrapper is ReaderWrapper ? 0 : Seqs.Length;
        wrapper.AsUInt32(() => countSeqs, c => countSeqs = c);

        if (wrapper is ReaderWrapper)
        {
          Seqs = new GraphSeq[countSeqs];
        }
        for (int b = 0; b < countSeqs; b++)
        {
          int i = b;
          // Covers both a freshly allocated array on read and a null slot left by a caller on
          // write; in the second case an empty series is written.
          if (Seqs[i] == null)
          {
            Seqs[i] = new GraphSeq();
          }

          Seqs[i].Serialize(wrapper);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is GraphDataPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}

/// <summary>
/// Table setup packet: table index followed by a length-prefixed array of Str column headers.
/// </summary>
public class TableInitPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x4;

    uint IPacket<uint>.Id => UiId;
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private uint _index;

    public uint Index
    {
        get { return _index; }
        set { SetProperty(ref _index, value); }
    }

    private Str[] _headers = new Str[0];

    public Str[] Headers
    {
        get { return _headers; }
        set { SetProperty(ref _headers, value); }
    }

    /// <summary>
    /// For two headers the layout is Index, count 2, then each header as its own count and bytes.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Index, d => Index = d);
        int countHeaders = wrapper is ReaderWrapper ? 0 : Headers.Length;
        wrapper.AsUInt32(() => countHeaders, c => countHeaders = c);

        if (wrapper is ReaderWrapper)
        {
          Headers = new Str[countHeaders];
        }
        for (int b = 0; b < countHeaders; b++)
        {
          int i = b;
          if (Headers[i] == null)
          {
            Headers[i] = new Str();
          }

          Headers[i].Serialize(wrapper);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is TableInitPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}

/// <summary>
/// Single table entry made of a value string, an info string and a uint colour, serialized in that
/// order.
/// </summary>
public class TableCell : NotifyPropertyChanged
{
    private Str _value = new Str();

    public Str Value
    {
        get { return _value; }
        set { SetProperty(ref _value, value); }
    }

    private Str _info = new Str();

    public Str Info
    {
        get { return _info; }
        set { SetProperty(ref _info, value); }
    }

    private uint _color = 0;

    public uint Color
    {
        get { return _color; }
        set { SetProperty(ref _color, value); }
    }

    /// <summary>
    /// Null strings are replaced with empty ones first, so a written cell always has both Str
    /// sections, each possibly with count 0.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        if (Value == null)
        {
            Value = new Str();
        }

        Value.Serialize(wrapper);
        if (Info == null)
        {
            Info = new Str();
        }

        Info.Serialize(wrapper);
        wrapper.AsUInt32(() => Color, d => Color = d);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler Updated;
}

/// <summary>
/// Table data packet: table index, Append flag, then a flat length-prefixed array of TableCell.
/// </summary>
public class TableDataPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x5;

    uint IPacket<uint>.Id => UiId;
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private uint _index;

    public uint Index
    {
        get { return _index; }
        set { SetProperty(ref _index, value); }
    }

    private bool _append;

    public bool Append
    {
        get { return _append; }
        set { SetProperty(ref _append, value); }
    }

    private TableCell[] _cells = new TableCell[0];

    public TableCell[] Cells
    {
        get { return _cells; }
        set { SetProperty(ref _cells, value); }
    }

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Index, d => Index = d);
        wrapper.AsByte(() => Append ? 1 : 0, d => Append = d > 0);
        int countCells = wrapper is ReaderWrapper ? 0 : Cells.Length;
        wrapper.AsUInt32(() => countCells, c => countCells = c);

        if (wrapper is ReaderWrapper)
        {
          Cells = new TableCell[countCells];
        }
        for (int b = 0; b < countCells; b++)
        {
          int i = b;
          // Reading allocates an array of nulls, so each cell is created here before it reads its
          // own Value, Info and Color.
          if (Cells[i] == null)
          {
            Cells[i] = new TableCell();
          }

          Cells[i].Serialize(wrapper);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is TableDataPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}

/// <summary>
/// Error packet carrying two strings, Key then Value.
/// </summary>
public class ErrorPacket : NotifyPropertyChanged, IPacket<uint>
{
    private const int Id = 0x100;
    private const int UiId = 0x6;

    uint IPacket<uint>.Id => UiId;
    public int UIId { get; set; } = UiId;
    public byte MaxLength => this.Length();
    private Str _key = new Str();

    public Str Key
    {
        get { return _key; }
        set { SetProperty(ref _key, value); }
    }

    private Str _value = new Str();

    public Str Value
    {
        get { return _value; }
        set { SetProperty(ref _value, value); }
    }

    public void Serialize(Wrapper wrapper)
    {
        if (Key == null)
        {
            Key = new Str();
        }

        Key.Serialize(wrapper);
        if (Value == null)
        {
            Value = new Str();
        }

        Value.Serialize(wrapper);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Like the other packets, two ErrorPacket instances match whenever their Id and UIId agree,
    /// whatever their Key and Value hold.
    /// </summary>
    public bool IsEqualsWith(IPacket<uint> packet)
    {
        return packet is ErrorPacket p && packet.Id == ((IPacket<uint>)this).Id && p.UIId == UIId;
    }

    public event EventHandler Updated;
}
