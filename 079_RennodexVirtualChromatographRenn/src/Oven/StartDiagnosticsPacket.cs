/*
 * Holds the oven's self-test status under identifier 8, with the same eight bytes as the
 * diagnostics packet: two supply fuses, heater and Peltier power, the fan, heater and Peltier
 * tests, and an overall code. Every field is a change-notifying byte property. Serialize lists the
 * fields for the wrapper in declaration order, and that order is the byte layout. Because the
 * order matches the diagnostics packet, a byte at a given position lands in the same-named
 * property in either packet.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Запуск диагностики
    /// </summary>
    internal class StartDiagnosticsPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 8;

        /// <summary>
        /// Конструктор
        /// </summary>
        public StartDiagnosticsPacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            // Fixed at 8 for every instance.
            get { return _id; }
        }

        private byte _uPlusV;
        /// <summary>
        /// состояние предохранителя +5В 
        /// </summary>
        public byte U_Plus_V
        {
            get { return _uPlusV; }
            set { SetProperty(ref _uPlusV, value, "U_Plus_V"); }
        }

        private byte _uPlusXII;
        /// <summary>
        /// состояние предохранителя +12В 
        /// </summary>
        public byte U_Plus_XII
        {
            get { return _uPlusXII; }
            set { SetProperty(ref _uPlusXII, value, "U_Plus_XII"); }
        }

        private byte _heaterPower;
        /// <summary>
        /// состояние 
        /// </summary>
        public byte HeaterPower
        {
            get { return _heaterPower; }
            set { SetProperty(ref _heaterPower, value, "HeaterPower"); }
        }

        private byte _peltierPower;
        /// <summary>
        /// состояние 
        /// </summary>
        public byte PeltierPower
        {
            get { return _peltierPower; }
            set { SetProperty(ref _peltierPower, value, "PeltierPower"); }
        }

        private byte _fanTest;
        /// <summary>
        /// состояние 
        /// </summary>
        public byte FanTest
        {
            get { return _fanTest; }
            set { SetProperty(ref _fanTest, value, "FanTest"); }
        }

        private byte _heaterTest;
        /// <summary>
        /// состояние 
        /// </summary>
        public byte HeaterTest
        {
            get { return _heaterTest; }
            set { SetProperty(ref _heaterTest, value, "HeaterTest"); }
        }

        private byte _peltierTest;
        /// <summary>
        /// состояние 
        /// </summary>
        public byte PeltierTest
        {
            get { return _peltierTest; }
            set { SetProperty(ref _peltierTest, value, "PeltierTest"); }
        }

        /// <summary>
        /// Values other than 0, 3 and 5 are stored as they are; nothing here restricts the byte.
        /// </summary>
        private byte _common;
        /// <summary>
        /// Состояние 
        /// 0 – OK (норма), 
        /// 3 – испытание в стадии реализации 
        /// 5 – ошибка диагностического модуля 
        /// </summary>
        public byte Common
        {
            get { return _common; }
            set { SetProperty(ref _common, value, "Common"); }
        }

        /// <summary>
        /// Eight one-byte fields, copied without scaling. The position of each call is what ties a
        /// byte to its property, so changing the order shifts every later field.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
            wrapper.AsByte(() => U_Plus_XII, b => U_Plus_XII = b);
            wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
            wrapper.AsByte(() => PeltierPower, b => PeltierPower = b);
            wrapper.AsByte(() => FanTest, b => FanTest = b);
            wrapper.AsByte(() => HeaterTest, b => HeaterTest = b);
            wrapper.AsByte(() => PeltierTest, b => PeltierTest = b);
            wrapper.AsByte(() => Common, val => Common = val);
        }
    }
}
