namespace Rennodex.PeripheryPlugin.Common
{
    /// <summary>
    /// Тип АСД
    /// </summary>
    public enum ASType
    {
        /// <summary>
        /// Неопределен
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// АСД2М
        /// </summary>
        AS2M = 1,
        /// <summary>
        /// АСД3Д
        /// </summary>        
        AS3D = 4,
        /// <summary>
        /// АСД2М-18
        /// </summary>
        AS2M18 = 5,
        /// <summary>
        /// Members from here down to the next summary carry no description; the numbering is not
        /// contiguous, so values must be kept exactly as sent or stored.
        /// </summary>
        AS3DHS = 10,
        AS3DU = 11,
        ASSPME = 12,
        /// <summary>
        /// СВД (TDS)
        /// </summary>
        TDS = 20,
        /// <summary>
        /// Value 129 breaks the small-number sequence of the other types; keep it unchanged, since
        /// the numeric value is what identifies the model.
        /// </summary>
        AS2M24 = 129,
    }

    /// <summary>
    /// Перечисление стейджей, одинаковых для всех панелей
    /// </summary>
    public enum ChannelStage
    {
        /// <summary>
        /// Zero is the default of the enum, so an unset stage reads as Null rather than as any real
        /// stage.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Подготовка
        /// </summary>
        Preparation = 1,
        /// <summary>
        /// Ожидание готовности и розжига (ионизации)
        /// </summary>
        Waiting = 2,
        /// <summary>
        /// Осуществляется ионизация
        /// </summary>
        Firing = 3,
        /// <summary>
        /// Готовность
        /// </summary>
        Ready = 4,
        /// <summary>
        /// Подготовка к продувке
        /// </summary>
        BlowingPreparation = 5,
        /// <summary>
        /// Продувка
        /// </summary>
        Blowing = 6,
        /// <summary>
        /// Экономичный режим
        /// </summary>
        Economy = 7,
        /// <summary>
        /// Остывание
        /// </summary>
        Cooling = 8,
        /// <summary>
        /// Идет анализ
        /// </summary>
        Analysis = 9,
        /// <summary>
        /// Distinct from UnknownNull: this is a defined stage, while UnknownNull marks a stage id
        /// that could not be matched.
        /// </summary>
        FatalError = 10,
        /// <summary>
        /// Стейдж неизвестен, определить по id не удалось
        /// </summary>
        UnknownNull = 123456,
    }

    /// <summary>
    /// Коды ошибок
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Zero is the default, so an unset code reads as no error.
        /// </summary>
        None = 0,
        VialMissing = 1,
        FatalError = 2,
    }
}
