using System;

namespace Rennodex.Panel.Common
{
    ///Для девайсов, которые поддерживают управление питанием, например сон и выключение.
    public interface IPowerSupport
    {
        /// <summary>
        /// Переводит в спящий режим.
        /// </summary>
        void Sleep(TimeSpan sleepTime);
        /// <summary>
        /// The lite flag selects a shutdown variant.
        /// </summary>
        void SwitchOff(bool lite);
    }
}
