/*
 * Carries the result of an oven self-test as eight status bytes: two supply fuses, heater and
 * Peltier power, the fan, heater and Peltier tests, and an overall code. Each value is a
 * change-notifying property set through SetProperty. Serialize gives the wrapper a getter and a
 * setter per byte in declaration order, and that order fixes the layout. The packet reports
 * identifier 9. The start-diagnostics packet, identifier 8, lists the same eight fields in the
 * same order.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Диагностика
    /// </summary>
    internal class DiagnosticsPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 9;

        /// <summary>
        /// Конструктор
        /// </summary>
        public DiagnosticsPacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            // Always 9; the field is read-only and gets its value from its initializer.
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
        /// Состояние питания нагревателей 
        /// </summary>
        public byte HeaterPower
        {
            get { return _heaterPower; }
            set { SetProperty(ref _heaterPower, value, "HeaterPower"); }
        }

        private byte _peltierPower;
        /// <summary>
        /// Состояние питания 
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
        /// The summary documents only the values 0, 3 and 5, but the property accepts and stores
        /// any byte.
        /// </summary>
        private byte _common;
        /// <summary>
        /// Состояние диагностики   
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
        /// Each byte maps to one property without conversion or range check. The position of a call
        /// in this sequence is the only link between a device byte and its property, so reordering
        /// the calls moves bytes into different properties.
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
            // The overall code comes last, after the seven individual checks.
            wrapper.AsByte(() => Common, val => Common = val);
        }
    }
}
