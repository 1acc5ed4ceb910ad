using System;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    /// <summary>
    /// Перечисление состояний клапанов
    /// </summary>
    [Flags]
    public enum ValvesState
    {
        /// <summary>
        /// Впуск 1, Выпуск 2
        /// </summary>
        A = 0x01,

        /// <summary>
        /// Впуск 1, Выпуск 3
        /// </summary>
        B = 0x02,

        /// <summary>
        /// Впуск 2, Выпуск 3
        /// </summary>
        C = 0x04,

        /// <summary>
        /// Все порты закрыты
        /// </summary>
        D = 0x08
    }
}
