/*
 * Holds the oven's configuration: the thermostat's lower and upper temperature limits, the
 * positions of two valves and two on/off flags. Each value is a change-notifying property. The
 * packet reports identifier 2. Serialize hands the wrapper a getter and a setter for each field in
 * a fixed order, so that order is the byte layout in both directions. Temperatures travel as
 * scaled integers, and the two flags travel as single bytes of which only 0 and 1 are accepted on
 * input.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Пакет определяющий порог срабатывания термостата и положение вентиля 
    /// </summary>
    internal class ConfigPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 2;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ConfigPacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            // Fixed at 2 for every instance; with no setter, the identifier cannot change after
            // construction.
            get { return _id; }
        }

        private float _minTemperature;
        /// <summary>
        /// Минимальная температура
        /// </summary>
        [ConfigParameter]
        public float MinTemperature
        {
            get { return _minTemperature; }
            set { SetProperty(ref _minTemperature, value, "MinTemperature"); }
        }

        private float _maxTemperature;
        /// <summary>
        /// Максимальная температура
        /// </summary>
        [ConfigParameter]
        public float MaxTemperature
        {
            get { return _maxTemperature; }
            set { SetProperty(ref _maxTemperature, value, "MaxTemperature"); }
        }

        private byte _valveIPosition;
        /// <summary>
        /// Положение клапана 1
        /// </summary>
        [ConfigParameter]
        public byte ValveIPosition
        {
            get { return _valveIPosition; }
            set { SetProperty(ref _valveIPosition, value, "ValveIPosition"); }
        }

        private byte _valveIiPosition;
        /// <summary>
        /// Положение клапана 2 
        /// </summary>
        [ConfigParameter]
        public byte ValveIIPosition
        {
            get { return _valveIiPosition; }
            set { SetProperty(ref _valveIiPosition, value, "ValveIIPosition"); }
        }

        public const string SeparateThermPropertyName = "SeparateTherm";
        private bool _separateTherm;
        /// <summary>
        /// Отдельное термостатирование радиаторов
        /// </summary>
        [ConfigParameter(Alias = "SeparateThermostating")]
        public bool SeparateTherm
        {
            get { return _separateTherm; }
            set { SetProperty(ref _separateTherm, value, SeparateThermPropertyName); }
        }

        public const string EnableDoorSensorPropertyName = "EnableDoorSensor";
        private bool _enableDoorSensor;
        /// <summary>
        /// Разрешить датчик двери
        /// </summary>
        [ConfigParameter(Alias = "EnableDoorSensor")]
        public bool EnableDoorSensor
        {
            get { return _enableDoorSensor; }
            set { SetProperty(ref _enableDoorSensor, value, EnableDoorSensorPropertyName); }
        }

        public void Serialize(Wrapper wrapper)
        {
            // Temperatures are multiplied by 100 before going out as unsigned 16-bit values and
            // divided by 100 when read back, so 37.5 degrees travels as 3750 and 3750 returns as
            // 37.5.
            wrapper.AsUInt16(() => MinTemperature*100, f => MinTemperature = f/100);
            wrapper.AsUInt16(() => MaxTemperature*100, f => MaxTemperature = f/100);
            // Valve positions are copied byte for byte, with no range check in either direction.
            wrapper.AsByte(() => ValveIPosition, b => ValveIPosition = b);
            wrapper.AsByte(() => ValveIIPosition, b => ValveIIPosition = b);
            // The flag is sent as 1 or 0. On input, any byte above 1 hits the early return and the
            // property keeps its previous value, so 2 leaves SeparateTherm unchanged while 0 and 1
            // set it to false and true.
            wrapper.AsByte(() => SeparateTherm ? 1 : 0, b =>
                               {
                                   if (b > 1) return;
                                   SeparateTherm = b > 0;
                               });
            // Same rule as the flag before it: only 0 or 1 changes EnableDoorSensor. This is the
            // last field of the layout.
            wrapper.AsByte(() => EnableDoorSensor ? 1 : 0, b =>
                                                           {
                                                               if (b > 1) return;
                                                               EnableDoorSensor = b > 0;
                                                           });
        }
    }
}
