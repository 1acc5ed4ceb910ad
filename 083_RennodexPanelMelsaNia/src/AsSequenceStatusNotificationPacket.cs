namespace Rennodex.Panel.MelsaNia;

using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

/// <summary>
/// Packet with P byte 0x0b and C byte 0x83. The payload is 15 bytes: five fields with two reserved
/// gaps, read and written in one fixed order.
/// </summary>
public class AsSequenceStatusNotificationPacket : PacketBase
{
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
    protected override byte C => 0x83;

    #endregion

    /// <summary>
    /// Serializes properties to specified <see cref="Wrapper"/> instance.
    /// </summary>
    /// <param name="wrapper">The <see cref="Wrapper"/> instance.</param>
    public override void Serialize(Wrapper wrapper)
    {
        // Serialize runs in both directions. A reader calls the setters and a writer calls the
        // getters, so the field order here is the wire layout and must match the instrument
        // exactly.
        wrapper.AsByte(() => (byte)this.RunningStatus, b => this.RunningStatus = (SequenceRunningStatus)b);
        // One byte is skipped between RunningStatus and CurrentSequence. Removing it shifts every
        // later field by one.
        wrapper.Skip(1);
        wrapper.AsByte(() => this.CurrentSequence, b => this.CurrentSequence = b);
        wrapper.AsByte(() => this.TotalSequenceNumber, b => this.TotalSequenceNumber = b);
        wrapper.AsByte(() => this.PrioritySequence, b => this.PrioritySequence = b);
        // Seven bytes are skipped at the end to keep the total payload length fixed.
        wrapper.Skip(7);

        // Updated is raised only after every field has been read, so listeners never see a
        // half-filled packet. Writing raises nothing.
        if (wrapper is ReaderWrapper)
        {
            this.RaiseUpdated();
        }
    }

    #region Properties

    /// <summary>
    /// RunningStatus property name.
    /// </summary>
    public const string RunningStatusPropertyName = "RunningStatus";

    private SequenceRunningStatus _runningStatus;

    /// <summary>
    /// RunningStatus property.
    /// </summary>
    /// <value>
    /// The RunningStatus property gets or sets the value of the _runningStatus field.
    /// </value>
    public SequenceRunningStatus RunningStatus
    {
        get => this._runningStatus;
        set => this.SetProperty(ref this._runningStatus, value, RunningStatusPropertyName);
    }

    /// <summary>
    /// CurrentSequence property name.
    /// </summary>
    public const string CurrentSequencePropertyName = "CurrentSequence";

    private byte _currentSequence;

    /// <summary>
    /// CurrentSequence property.
    /// </summary>
    /// <value>
    /// The CurrentSequence property gets or sets the value of the _currentSequence field.
    /// </value>
    public byte CurrentSequence
    {
        get => this._currentSequence;
        set => this.SetProperty(ref this._currentSequence, value, CurrentSequencePropertyName);
    }

    /// <summary>
    /// TotalSequenceNumber property name.
    /// </summary>
    public const string TotalSequenceNumberPropertyName = "TotalSequenceNumber";

    private byte _totalSequenceNumber;

    /// <summary>
    /// TotalSequenceNumber property.
    /// </summary>
    /// <value>
    /// The TotalSequenceNumber property gets or sets the value of the _totalSequenceNumber field.
    /// </value>
    public byte TotalSequenceNumber
    {
        get => this._totalSequenceNumber;
        set => this.SetProperty(ref this._totalSequenceNumber, value, TotalSequenceNumberPropertyName);
    }

    /// <summary>
    /// PrioritySequence property name.
    /// </summary>
    public const string PrioritySequencePropertyName = "PrioritySequence";

    private byte _prioritySequence;

    /// <summary>
    /// PrioritySequence property.
    /// </summary>
    /// <value>
    /// The PrioritySequence property gets or sets the value of the _prioritySequence field.
    /// </value>
    public byte PrioritySequence
    {
        get => this._prioritySequence;
        set => this.SetProperty(ref this._prioritySequence, value, PrioritySequencePropertyName);
    }

    #endregion
}
