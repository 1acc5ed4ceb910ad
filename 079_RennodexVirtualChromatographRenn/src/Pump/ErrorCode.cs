namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    /// <summary>
    /// Перечисление кодов ошибок
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Ошибка датчика давления
        /// </summary>
        ERR_PRESSURESNSA = 1,
        /// <summary>
        /// Превышено максимальное давление
        /// </summary>
        ERR_MAXPRESSURE = 2,
        /// <summary>
        /// Превышено минимальное давление
        /// </summary>
        ERR_MINPRESSURE = 4,
        /// <summary>
        /// Внутренняя негерметичность
        /// </summary>
        ERR_LEAKINTERNAL = 8,
        /// <summary>
        /// Внешняя негерметичность
        /// </summary>
        ERR_LEAKEXTERNAL = 16,
        /// <summary>
        /// Ошибка драйвера ШД1
        /// </summary>
        ERR_DRVSM1 = 32,
        /// <summary>
        /// Ошибка драйвера ШД2
        /// </summary>
        ERR_DRVSM2 = 64,
        /// <summary>
        /// Нет сигнала оптодатчика ШД1
        /// </summary>
        NONSIG_OPTOSNS1 = 128,
        /// <summary>
        /// Нет сигнала оптодатчика ШД2
        /// </summary>
        NONSIG_OPTOSNS2 = 256,
        /// <summary>
        /// Ошибка драйвера клапанов 
        /// </summary>
        ERR_DRVVALVE = 512,
        /// <summary>
        /// Ошибка питания 
        /// </summary>
        ERR_SYSPWR = 1024,
        /// <summary>
        /// Ошибка питания драйвера шаговых двигателей
        /// </summary>
        ERR_DRVSMPWR = 2048,
        /// <summary>
        /// Ошибка питания драйвера клапанов
        /// </summary>
        ERR_DRVVALVESHORTC = 4096
    }
}
