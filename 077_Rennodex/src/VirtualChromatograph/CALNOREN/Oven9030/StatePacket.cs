/*
 * Carries the oven's measured status in a layout ending at byte 0x17, so 24 bytes in all. The
 * fields are the state, an error code, the program step, elapsed time, temperature, the
 * external-ready flag, the temperature-ready code and both valve positions. Serialize seeks to
 * each offset and maps one property through a getter/setter pair, so the same code reads a status
 * frame into the properties or writes them out. After a read, Updated is raised once, so
 * subscribers see every field from the same frame.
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

public class StatePacket : NotifyPropertyChanged,
                           IPacket
{
    /// <summary>
    /// Measured once per type, on first use, from a fresh default instance.
    /// </summary>
    private static readonly Lazy<long> MaxLength = new(() => new StatePacket().Length());

    private readonly string _id;
    private InstrumentState _state;
    private ErrorCode _errorCode;
    private uint _eventStep;
    private float _elapseTime;
    private float _temperature;
    private bool _isExtInReady;
    private byte _tempReady;
    private ValvePosition _valveI;
    private ValvePosition _valveIi;

    public StatePacket(string id = nameof(StatePacket))
    {
        _id = id;
    }

    uint IPacket.Code => 0x0009_0004;
    long IPacket.MaxLength => MaxLength.Value;
    string IComposite.Id => _id;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // State takes one byte. Bytes 0x01 to 0x03 are skipped, so the four 4-byte fields that
        // follow sit at 0x04, 0x08, 0x0C and 0x10.
        wrapper.Seek(0x00)
            .AsByte(() => State,
                    v => State = v);
        wrapper.Seek(0x04)
            .AsUInt32(() => ErrorCode,
                      v => ErrorCode = v);
        wrapper.Seek(0x08)
            .AsUInt32(() => EventStep,
                      v => EventStep = v);
        wrapper.Seek(0x0C)
            .AsSingle(() => ElapseTime,
                      v => ElapseTime = v);
        wrapper.Seek(0x10)
            .AsSingle(() => Temperature,
                      v => Temperature = v);
        // From 0x14 the remaining four values are single bytes packed back to back, ending at
        // 0x17; the bool is stored as one byte.
        wrapper.Seek(0x14)
            .AsByte(() => IsExtInReady,
                    v => IsExtInReady = v);
        wrapper.Seek(0x15)
            .AsByte(() => TempReady,
                    v => TempReady = v);
        wrapper.Seek(0x16)
            .AsByte(() => ValveI,
                    v => ValveI = v);
        wrapper.Seek(0x17)
            .AsByte(() => ValveII,
                    v => ValveII = v);
        // Writing never raises Updated; only a ReaderWrapper marks the end of a fresh frame.
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public event Action<IPacket>? Updated;

    private void RaiseUpdated()
    {
        Updated?.Invoke(this);
    }

    /// <summary>
    ///     Состояние термостата колонок
    /// </summary>
    [MeasuredParameter]
    public InstrumentState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    /// <summary>
    ///     Код ошибки
    /// </summary>
    [MeasuredParameter]
    public ErrorCode ErrorCode
    {
        get => _errorCode;
        set => SetProperty(ref _errorCode, value);
    }

    /// <summary>
    ///     Шаг программы
    /// </summary>
    [MeasuredParameter]
    public uint EventStep
    {
        get => _eventStep;
        set => SetProperty(ref _eventStep, value);
    }

    /// <summary>
    ///     Время, прошедшее с момента старта
    /// </summary>
    [MeasuredParameter]
    public float ElapseTime
    {
        get => _elapseTime;
        set => SetProperty(ref _elapseTime, value);
    }

    /// <summary>
    ///     Таемпература окна
    /// </summary>
    [MeasuredParameter]
    public float Temperature
    {
        get => _temperature;
        // Bypasses SetProperty and calls RaisePropertyChanged on every assignment, so a repeated
        // reading still raises a change notification.
        set
        {
            _temperature = value;
            RaisePropertyChanged(nameof(Temperature));
        }
    }

    /// <summary>
    ///     Состояние сигнала о готовности от внешнего устройства
    /// </summary>
    [MeasuredParameter]
    public bool IsExtInReady
    {
        get => _isExtInReady;
        set => SetProperty(ref _isExtInReady, value);
    }

    /// <summary>
    ///     Код готовности основного датчика. 0x00 - не готов, 0x01 - готов.
    /// </summary>
    [MeasuredParameter]
    public byte TempReady
    {
        get => _tempReady;
        set => SetProperty(ref _tempReady, value);
    }

    /// <summary>
    ///     ПОложение крана I
    /// </summary>
    [MeasuredParameter]
    public ValvePosition ValveI
    {
        // EventPacket and SetupPacket carry valve positions as plain bytes, but this status packet
        // exposes them as ValvePosition.
        get => _valveI;
        set => SetProperty(ref _valveI, value);
    }

    /// <summary>
    ///     ПОложение крана II
    /// </summary>
    [MeasuredParameter]
    public ValvePosition ValveII
    {
        get => _valveIi;
        set => SetProperty(ref _valveIi, value);
    }
}
