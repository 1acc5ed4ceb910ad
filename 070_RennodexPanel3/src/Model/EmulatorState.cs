using Rennodex.Panel.ProxyModel;
using System.Collections.Generic;

namespace Rennodex.Panel3.Model;

/// <summary>
/// Состояние эмулятора.
/// </summary>
public class EmulatorStateProxy
{
    /// <summary>
    /// Starts non-null, so a new state serializes with an empty status and device list instead of
    /// null.
    /// </summary>
    public EmulatorStatusProxy Status { get; set; } = new EmulatorStatusProxy();

    public List<EmulatorDeviceProxy> Devices { get; set; } = new List<EmulatorDeviceProxy>();
}

/// <summary>
/// Режимы сервера эмулятора.
/// </summary>
public class EmulatorStatusProxy
{
    /// <summary>
    /// Имя готового состояния, по которому подняты приборы, или null, если этот набор собран не готовым.
    /// </summary>
    public string Preset { get; set; }

    public bool PresetCustom { get; set; }

    public int Port { get; set; }

    public bool IsWorking { get; set; }

    /// <summary>
    /// Размер порций, ограничивает ответ прибору, но не накопленную очередь.
    /// </summary>
    public int SendableCount { get; set; }

    public int WrongCount { get; set; }

    /// <summary>
    /// Задержка между порциями в миллисекундах.
    /// </summary>
    public int SendDelay { get; set; }

    /// <summary>
    /// Серийный номер масс-спектрометра, который называет себя приложению.
    /// </summary>
    public string Serial { get; set; }

    public bool SerialCustom { get; set; }

    /// <summary>
    /// Defaults to 1, not 0. A status built without setting Speed keeps 1.
    /// </summary>
    public double Speed { get; set; } = 1;

    /// <summary>
    /// Готовых неисправностей всего, до которых дотянется мастер.
    /// </summary>
    public int FaultCount { get; set; }

    /// <summary>
    /// Неисправностей, взведенных сразу, не ожидая условия.
    /// </summary>
    public int ArmedFaultCount { get; set; }

    /// <summary>
    /// Ошибок отклоненных записей мастера.
    /// </summary>
    public int ErrorCount { get; set; }

    /// <summary>
    /// Записей полного журнала под отмену.
    /// </summary>
    public int UndoCount { get; set; }

    public string UndoKind { get; set; }

    public string UndoSubject { get; set; }

    /// <summary>
    /// Clients and Series start non-null. An idle server reports an empty list and a default
    /// series.
    /// </summary>
    public List<EmulatorClientProxy> Clients { get; set; } = new List<EmulatorClientProxy>();

    public EmulatorSeriesProxy Series { get; set; } = new EmulatorSeriesProxy();
}

/// <summary>
/// Состояние серии проб.
/// </summary>
public class EmulatorSeriesProxy
{
    public bool Running { get; set; }

    public int Total { get; set; }

    public int Done { get; set; }

    /// <summary>
    /// Пауза между пробами, в миллисекундах.
    /// </summary>
    public int Pause { get; set; }

    /// <summary>
    /// Чем закончилась серия, если остановилась не сама.
    /// </summary>
    public string State { get; set; }
}

/// <summary>
/// Запись журнала эмулятора.
/// </summary>
public class EmulatorJournalEntryProxy
{
    public long Id { get; set; }

    /// <summary>
    /// Times here, in ConnectedAt and in Since are text, not DateTime. Their format is whatever the
    /// producer writes.
    /// </summary>
    public string Time { get; set; }

    public string Kind { get; set; }

    public string Source { get; set; }
    public string Text { get; set; }

    public int Count { get; set; }
}

/// <summary>
/// Неисправность эмулятора.
/// </summary>
public class EmulatorFaultProxy
{
    public string Kind { get; set; }
    public string DeviceId { get; set; }

    /// <summary>
    /// Carried next to DeviceId and DeviceName so a fault can be shown without looking up the
    /// device.
    /// </summary>
    public int DeviceNumber { get; set; }

    public string DeviceName { get; set; }

    /// <summary>
    /// Какое действие прибора задела.
    /// </summary>
    public string State { get; set; }

    /// <summary>
    /// Условие, по которому она срабатывает.
    /// </summary>
    public string Trigger { get; set; }

    /// <summary>
    /// Значение, к которому тянется прибор, там где условие - выход на уставку.
    /// </summary>
    public double TriggerValue { get; set; }

    /// <summary>
    /// Сколько секунд держится после срабатывания.
    /// </summary>
    public int Duration { get; set; }

    /// <summary>
    /// Момент срабатывания.
    /// </summary>
    public string Since { get; set; }
}

/// <summary>
/// Перед заменой плана.
/// </summary>
public class EmulatorImportPreviewProxy
{
    public string Error { get; set; }

    /// <summary>
    /// Starts empty, so a preview that only carries Error still has a non-null list.
    /// </summary>
    public List<EmulatorDeviceDiffProxy> Devices { get; set; } = new List<EmulatorDeviceDiffProxy>();
}

/// <summary>
/// Прибор в сравнении планов.
/// </summary>
public class EmulatorDeviceDiffProxy
{
    public string Id { get; set; }

    public int Number { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// same - без изменений, changed - тот же прибор, но план задел главу или имена, added - его не было, removed - его больше нет.
    /// </summary>
    public string Status { get; set; }

    public int Params { get; set; }

    public int ParamsAdded { get; set; }

    public int ParamsRemoved { get; set; }

    /// <summary>
    /// Главы, у которых изменился сам параметр, а не состояние.
    /// </summary>
    public int ValuesChanged { get; set; }
}

/// <summary>
/// Результат изменения адреса самого эмулятора.
/// </summary>
public class EmulatorSaveResult
{
    /// <summary>
    /// When the address change succeeds, Status is the state already built for the new address.
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// Состояние, уже собранное с новым адресом.
    /// </summary>
    public EmulatorStatusProxy Status { get; set; }
}

/// <summary>
/// Масс-спектрометр, который эмулятор назначил себе вместо настоящего.
/// </summary>
public class EmulatorInstrumentProxy
{
    public string Serial { get; set; }
    public string Address { get; set; }
}

/// <summary>
/// Результат замены плана.
/// </summary>
public class EmulatorImportResult
{
    /// <summary>
    /// When the replacement succeeds, State is the whole state after it, not just the changed
    /// devices.
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// Новое состояние после замены плана.
    /// </summary>
    public EmulatorStateProxy State { get; set; }
}

/// <summary>
/// Программа, подключенная к эмулятору.
/// </summary>
public class EmulatorClientProxy
{
    public string Address { get; set; }

    public string ConnectedAt { get; set; }
}

/// <summary>
/// Прибор эмулятора.
/// </summary>
public class EmulatorDeviceProxy
{
    public string Id { get; set; }

    public int Number { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// DadGenerator and PeakGenerator have no initializer: they are null unless set, unlike Params.
    /// </summary>
    public EmulatorDadGeneratorProxy DadGenerator { get; set; }

    public EmulatorPeakGeneratorProxy PeakGenerator { get; set; }

    /// <summary>
    /// Starts empty, so a device with no parameters serializes as an empty list.
    /// </summary>
    public List<EmulatorParamProxy> Params { get; set; } = new List<EmulatorParamProxy>();
}

/// <summary>
/// Спектры УФ-детектора.
/// </summary>
public class EmulatorDadGeneratorProxy
{
    /// <summary>
    /// Номер точки старта.
    /// </summary>
    public int StartScan { get; set; }

    /// <summary>
    /// Номер точки конца сканирования.
    /// </summary>
    public int EndScan { get; set; }

    /// <summary>
    /// Количество повторений на одной точке.
    /// </summary>
    public int CountPerScan { get; set; }

    /// <summary>
    /// Шаг в длинах волн.
    /// </summary>
    public double Step { get; set; }

    /// <summary>
    /// Шум, доля от 0 до 1.
    /// </summary>
    public double Noise { get; set; }

    /// <summary>
    /// Дрейф, доля от 0 до 1.
    /// </summary>
    public double Drift { get; set; }

    /// <summary>
    /// Простые компоненты.
    /// </summary>
    public List<EmulatorDadComponentProxy> Components { get; set; } = new List<EmulatorDadComponentProxy>();
}

/// <summary>
/// Компонент смеси для эмуляции УФ-детектора.
/// </summary>
public class EmulatorDadComponentProxy
{
    /// <summary>
    /// Имя пика.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Время удерживания, в секундах.
    /// </summary>
    public double Retention { get; set; }

    /// <summary>
    /// Высота пика, в единицах макс. поглощ.
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// Ширина пика, в миллисекундах.
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// Средняя длина волны, в нанометрах.
    /// </summary>
    public double WaveLength { get; set; }

    /// <summary>
    /// Ширина окна, в нанометрах.
    /// </summary>
    public double Band { get; set; }
}

/// <summary>
/// Генератор пиков над базовой линией.
/// </summary>
public class EmulatorPeakGeneratorProxy
{
    /// <summary>
    /// Peaks and BaseLine start empty. Noise defaults to 0.
    /// </summary>
    public List<EmulatorPeakProxy> Peaks { get; set; } = new List<EmulatorPeakProxy>();

    public List<EmulatorBaseLinePointProxy> BaseLine { get; set; } = new List<EmulatorBaseLinePointProxy>();

    /// <summary>
    /// Уровень шума фона.
    /// </summary>
    public double Noise { get; set; }
}

/// <summary>
/// Пик в выбранном канале.
/// </summary>
public class EmulatorPeakProxy
{
    public string Name { get; set; }

    public double Retention { get; set; }

    public double Height { get; set; }

    /// <summary>
    /// Left and right widths are kept apart, so a peak can be asymmetric.
    /// </summary>
    public double WidthLeft { get; set; }

    public double WidthRight { get; set; }
}

/// <summary>
/// Точка базовой линии.
/// </summary>
public class EmulatorBaseLinePointProxy
{
    public double Time { get; set; }

    public double Level { get; set; }
}

/// <summary>
/// Прибор, к которому ходит эмулятор.
/// </summary>
public class EmulatorDeviceInfoProxy
{
    public string Id { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// Параметр к которому ходит эмулятор.
/// </summary>
public class EmulatorParamInfoProxy
{
    public string Id { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// Выставленный параметр прибора эмуляции.
/// </summary>
public class EmulatorParamProxy : ParamProxy
{
    /// <summary>
    /// Заполнено ли хоть одно из полей, из которых собирается запись, - чтобы не отсылать эмулятору пустую.
    /// </summary>
    public bool Sendable { get; set; }
}
