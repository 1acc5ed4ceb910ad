using System.ComponentModel;

namespace Rennodex.MSD.Settings {
    /// <summary>
    /// Limits and defaults for detector settings. Masses are in whole units, and scan lengths are
    /// in milliseconds, as noted below.
    /// </summary>
    public static class Consts {
        /// <summary>
        /// Минимальная масса
        /// </summary>
        public const int MinMass = 1;
        /// <summary>
        /// Максимальная масса
        /// </summary>
        public const int MaxMass = 1200;
        /// <summary>
        /// Максимальная скорость сканирования (масс/c)
        /// </summary>
        public const double MaxScanRate = 20000.0;
        /// <summary>
        /// Максимальная длина сканирования здесь и далее (мсек)
        /// </summary>
        public const double MaxScanLength = 300;
        /// <summary>
        /// Максимальная длина сканирования быстрым сканом
        /// </summary>
        public const double FastScanMaxLength = 0.00125;
        /// <summary>
        /// Минимальная длина сканирования
        /// </summary>
        public const double MinScanLength = 0;
        /// <summary>
        /// Длина сканирования по умолчанию
        /// </summary>
        public const double DefScanLength = 0.1;
        /// <summary>
        /// Максимальная ширина окна
        /// </summary>
        public const double MaxSimWidth = 10;
        /// <summary>
        /// Максимальная ширина окна для быстрого скана
        /// </summary>
        public const double MaxFastSimWidth = 1;
        /// <summary>
        /// Минимальная ширина окна
        /// </summary>
        public const double MinSimWidth = 0.1;
        /// <summary>
        /// По умолчанию ширина окна
        /// </summary>
        public const double DefSimWidth = 1;
        /// <summary>
        /// Максимальная длина интервала анализа
        /// </summary>
        public const double MaxAnalysLength = 60.0 * 24 * 7;
    }

    /// <summary>
    /// Калибровочный газ
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum CalibrationGas {
        /// <summary>
        /// Большой поток
        /// </summary>
        BigFlow = 1,
        /// <summary>
        /// Малый поток
        /// </summary>
        SmallFlow = 2,
        /// <summary>
        /// Выключен
        /// </summary>
        Off = 3
    }

    /// <summary>
    /// Режим сохранения результатов анализа
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum TypeRegistration {
        /// <summary>
        /// Profile keeps the full data, while Centroid keeps the reduced peaks.
        /// </summary>
        Profile = 1,
        Centroid = 2,
        TSim = 3
    }

    /// <summary>
    /// Тип реагента
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum GasReagent {
        /// <summary>
        /// Нет реагента
        /// </summary>
        Not = 0,
        /// <summary>
        /// Метан
        /// </summary>
        Methan = 1,
        /// <summary>
        /// Бутан
        /// </summary>
        IsoButan = 2,
        /// <summary>
        /// Двуокись углерода
        /// </summary>
        CO2 = 4,
        /// <summary>
        /// Аргон
        /// </summary>
        Argon
    }

    /// <summary>
    /// Тип ионизации
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum TypeIonization {
        /// <summary>
        /// Электронный удар
        /// </summary>
        EI = 1,
        /// <summary>
        /// Химическая ионизация
        /// </summary>
        CI = 2
    }

    /// <summary>
    /// Тип полярности
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum Polarity {
        /// <summary>
        /// Положительная
        /// </summary>
        Positive = 1,
        /// <summary>
        /// Отрицательная
        /// </summary>
        Negative = 2
    }

    /// <summary>
    /// Тип сканирования
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ScanType {
        /// <summary>
        /// Нормальное сканирование
        /// </summary>
        Normal = 1,
        /// <summary>
        /// Быстрое сканирование (Tsim)
        /// </summary>
        tSim = 2,
        /// <summary>
        /// Китайское сканирование
        /// </summary>
        China = 3
    }

    /// <summary>
    /// Способ ввода430-IC
    /// </summary>
    public enum DirectInputType {
        /// <summary>
        /// Ввод газа через фитинг
        /// </summary>
        Wire = 1,
        /// <summary>
        /// Ввод газа через кювету
        /// </summary>
        Cell = 2
    }

    /// <summary>
    /// Действие при выходе программы
    /// </summary>
    public enum ActionsExit {
        /// <summary>
        /// Ignore is 0 and means no action is taken on exit.
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Закрыть клапан импульса
        /// </summary>
        TurnOffGas = 1,
        /// <summary>
        /// Оставить клапан импульса в текущем состоянии
        /// </summary>
        LeaveGas = 2,
        /// <summary>
        /// Спросить пользователя о закрытии клапана
        /// </summary>
        AskUser = 3
    }

    
    /// <summary>
    /// This sets how the analysis length is determined.
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum TypeLengthAnalysis {
        /// <summary>
        /// Эквивалентно длине хроматограммы
        /// </summary>
        SameChrom = 1,
        /// <summary>
        /// Эквивалентно сумме длин сегментов MSD
        /// </summary>
        MSDSet = 2,
        /// <summary>
        /// Установленное значение
        /// </summary>
        Value = 3
    }

    /// <summary>
    /// Способ эвалюации
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum FittingType {
        /// <summary>
        /// Растянуть до номинала
        /// </summary>
        A = 1,
        /// <summary>
        /// Интерполяция данных
        /// </summary>
        B = 2
    }
}
