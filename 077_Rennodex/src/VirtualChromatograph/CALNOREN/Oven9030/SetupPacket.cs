/*
 * Holds the oven's full setup as one packet with fixed byte offsets. It carries a command, a
 * program count, an initial event, temperature limits, external start and ready signals, default
 * valve and mark-out states, an output time and a diagnosis block. Unlike the event and config
 * packets, Serialize seeks to an absolute offset before each field, so every value lands at its
 * stated position whatever precedes it. The nested InitEvent and Diagnosis objects are created
 * once in the constructor and serialized in place. Updated is raised only after a full read.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030;

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Wrapper = Rennodex.Panel.HPLC.Calnoren.Helpers.Wrapper;
using IBinarySerializable = Rennodex.Panel.HPLC.Calnoren.Helpers.IBinarySerializable;
using ReaderWrapper = Rennodex.Panel.HPLC.Calnoren.Helpers.ReaderWrapper;
using Rennodex.Panel.HPLC.Calnoren.Oven9030;

public class SetupPacket : NotifyPropertyChanged,
                           IPacket
{
    private static readonly Lazy<long> MaxLength = new(() => new SetupPacket().Length());

    private readonly string _id;
    private Command _command;
    private uint _programCount;
    /// <summary>
    /// Never reassigned after the constructor, so the object returned by InitEvent is the same one
    /// serialized at 0x08 for the packet's whole life.
    /// </summary>
    private readonly EventPacket _initEvent;
    private float _maxTemperature;
    private float _minTemperature;
    private InputEdge _startExtIn;
    private InputLevel _readyExtIn;
    private ContactState _startExtOut;
    private ContactState _readyExtOut;
    private byte _defaultValveI;
    private byte _defaultValveIi;
    private ContactState _defaultMarkOut;
    private uint _extoutTime;
    private readonly Diagnosis _diagnosis;

    public SetupPacket(string id = nameof(SetupPacket))
    {
        _id        = id;
        // Child ids are derived from this packet's id. With the default id they become
        // "SetupPacket.Diagnosis" and "SetupPacket.InitEvent".
        _diagnosis = new Diagnosis(id + ".Diagnosis");
        _initEvent = new EventPacket(id + ".InitEvent");
    }

    uint IPacket.Code => 0x0009_0002;
    long IPacket.MaxLength => MaxLength.Value;
    string IComposite.Id => _id;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // Command takes one byte at 0x00. Bytes 0x01 to 0x03 are skipped, so ProgramCount sits at
        // 0x04.
        wrapper.Seek(0x00)
            .AsByte(() => Command,
                    v => Command = v);
        wrapper.Seek(0x04)
            .AsUInt32(() => ProgramCount,
                      v => ProgramCount = v);
        // The initial event fills 0x08 up to 0x14: its two singles and four bytes make 12 bytes.
        wrapper.Seek(0x08).AsComposite(InitEvent);
        wrapper.Seek(0x14)
            .AsSingle(() => MaxTemperature,
                      v => MaxTemperature = v);
        wrapper.Seek(0x18)
            .AsSingle(() => MinTemperature,
                      v => MinTemperature = v);
        wrapper.Seek(0x1C)
            .AsByte(() => StartExtIn,
                    v => StartExtIn = v);
        wrapper.Seek(0x1D)
            .AsByte(() => ReadyExtIn,
                    v => ReadyExtIn = v);
        wrapper.Seek(0x1E)
            .AsByte(() => StartExtOut,
                    v => StartExtOut = v);
        wrapper.Seek(0x1F)
            .AsByte(() => ReadyExtOut,
                    v => ReadyExtOut = v);
        wrapper.Seek(0x20)
            .AsByte(() => DefaultValveI,
                    v => DefaultValveI = v);
        wrapper.Seek(0x21)
            .AsByte(() => DefaultValveII,
                    v => DefaultValveII = v);
        wrapper.Seek(0x22)
            .AsByte(() => DefaultMarkOut,
                    v => DefaultMarkOut = v);
        // Byte 0x23 is left untouched, so ExtoutTime starts at 0x24.
        wrapper.Seek(0x24)
            .AsUInt32(() => ExtoutTime,
                      v => ExtoutTime = v);
        // Diagnosis is serialized last, from 0x28 onward, after every fixed field.
        wrapper.Seek(0x28).AsComposite(Diagnosis);
        // Raised once at the end of a read, after the nested event and the diagnosis block have
        // also been processed.
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public event Action<IPacket>? Updated;

    private void RaiseUpdated()
    {
        Updated?.Invoke(this);
    }

    [AssignedParameter]
    public Command Command
    {
        get => _command;
        // Assigns and notifies on every set instead of going through SetProperty, so writing the
        // same command again still raises PropertyChanged.
        set
        {
            _command = value;
            RaisePropertyChanged(nameof(Command));
        }
    }

    [AssignedParameter]
    public uint ProgramCount
    {
        get => _programCount;
        set => SetProperty(ref _programCount, value);
    }

    public EventPacket InitEvent => _initEvent;

    [AssignedParameter]
    public float MaxTemperature
    {
        get => _maxTemperature;
        set => SetProperty(ref _maxTemperature, value);
    }

    [AssignedParameter]
    public float MinTemperature
    {
        get => _minTemperature;
        set => SetProperty(ref _minTemperature, value);
    }

    [AssignedParameter]
    public InputEdge StartExtIn
    {
        get => _startExtIn;
        set => SetProperty(ref _startExtIn, value);
    }

    [AssignedParameter]
    public InputLevel ReadyExtIn
    {
        get => _readyExtIn;
        set => SetProperty(ref _readyExtIn, value);
    }

    [AssignedParameter]
    public ContactState StartExtOut
    {
        get => _startExtOut;
        set => SetProperty(ref _startExtOut, value);
    }

    [AssignedParameter]
    public ContactState ReadyExtOut
    {
        get => _readyExtOut;
        set => SetProperty(ref _readyExtOut, value);
    }

    [AssignedParameter]
    public byte DefaultValveI
    {
        get => _defaultValveI;
        set => SetProperty(ref _defaultValveI, value);
    }

    [AssignedParameter]
    public byte DefaultValveII
    {
        get => _defaultValveIi;
        set => SetProperty(ref _defaultValveIi, value);
    }

    [AssignedParameter]
    public ContactState DefaultMarkOut
    {
        get => _defaultMarkOut;
        set => SetProperty(ref _defaultMarkOut, value);
    }

    [AssignedParameter]
    public uint ExtoutTime
    {
        get => _extoutTime;
        set => SetProperty(ref _extoutTime, value);
    }

    public Diagnosis Diagnosis => _diagnosis;
}
