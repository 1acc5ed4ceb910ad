namespace Rennodex.VirtualChromatograph.Runge.Helpers
{
    /// <summary>
    /// Тип модуля
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Модуль не установлен
        /// </summary>
        NotInstalled = 0,

        /// <summary>
        /// LED
        /// </summary>
        LED = 1,

        /// <summary>
        /// Спектральный фильтр
        /// </summary>
        SpectralFilter = 2,

        /// <summary>
        /// Измеритель проводимости
        /// </summary>
        ConductivityCell = 3,

        /// <summary>
        /// и выше Зарезервированно
        /// </summary>
        AndAboveReserved = 4,
    }
}
