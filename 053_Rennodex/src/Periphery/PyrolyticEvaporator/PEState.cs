/*
 * A display-side model of the device state built from change-notifying properties. It holds
 * measured and controlled temperatures, remaining heating times, a crash description with two
 * flags, and bit fields decoded from StateFlag. Setting StateFlag also sets Stage, Annealing,
 * TDHeating, CoolingDeviceHeating and CoolingDeviceCooling. CrashConverter turns a crash code into
 * text and updates the crash flags at the same time.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    /// <summary>
    /// Inherits NotifyPropertyChanged, so every setter reports its change under the matching
    /// PropertyName constant.
    /// </summary>
    public class PEState : NotifyPropertyChanged
    {
        /// <summary>
        /// Converts a crash code into a fixed Russian description and sets both crash flags as a
        /// side effect. The caller must still assign the returned text to Crash if it should be
        /// displayed.
        /// </summary>
        public string CrashConverter(byte code)
        {
            // Both flags follow the same test: any nonzero code makes them true, and zero makes
            // them false.
            CrashWrong = code > 0;
            CrashExists = code > 0;
            // Codes 1 to 22 map to messages. For zero, and for any code above 22, the result is
            // null, but a code above 22 still leaves both flags true.
            return code switch
            {
                01 => "Блокировка по заданной температуре переходной линии",
                02 => "Блокировка по заданной температуре нагрева захолаживающего устройства",
                03 => "Блокировка по заданной температуре охлаждения захолаживающего устройства",
                04 => "Блокировка по заданной температуре ПИ",
                05 => "Обрыв датчика переходной линии",
                06 => "Обрыв датчика термостата захолаживающего устройства",
                07 => "Обрыв датчика холодного спая",
                08 => "Обрыв датчика термостата ПИ",
                09 => "Перегрев выше блокировочной переходной линии",
                10 => "Перегрев выше блокировочной температуры термостата захолаживающего устройства",
                11 => "Перегрев выше блокировочной температуры холодного спая",
                12 => "Перегрев выше блокировочной температуры термостата ПИ",
                13 => "Короткое замыкание датчика переходной линии",
                14 => "Короткое замыкание датчика термостата захолаживающего устройства",
                15 => "Короткое замыкание датчика холодного спая",
                16 => "Короткое замыкание датчика термостата ПИ",
                17 => "Обрыв спирали термостата переходной линии",
                18 => "Обрыв спирали термостата ПИ",
                19 => "Обрыв спирали термостата захолаживающего устройства",
                20 => "Не охлаждается захолаживающее устройство",
                21 => "Ошибка внутреннего преобразования АЦП",
                22 => "Ошибка/предупреждение: закончился хладагент",
                _ => null,
            };
        }

        public const string PeripheryPropertyName = "Periphery";
        /// <summary>
        /// These fields are ints, although the device sends these values as bytes.
        /// </summary>
        private int _periphery;

        public const string TransferLineTemperatureControlledPropertyName = "TransferLineTemperatureControlled";
        private double _transferLineTemperatureControlled;

        public const string TDTeperatureControlledPropertyName = "TDTemperatureControlled";
        private double _tdTeperatureControlled;

        public const string CrashPropertyName = "Crash";
        /// <summary>
        /// Holds the text from CrashConverter, and may be null when no message applies.
        /// </summary>
        private string _crash;

        public const string CrashWrongPropertyName = "CrashWrong";
        private bool _crashWrong;

        public const string CrashExistsPropertyName = "CrashExists";
        private bool _crashExists;

        public const string DeviceTypePropertyName = "DeviceType";
        private int _deviceType;

        public const string CurrentIsothermPropertyName = "CurrentIsotherm";
        private int _currentIsotherm;

        public const string CoolingDeviceTemperaturePropertyName = "CoolingDeviceTemperature";
        private double _coolingDeviceTemperature;

        public const string TransferLineTemperaturePropertyName = "TransferLineTemperature";
        private double _transferLineTemperature;

        public const string ColdJunctionTemperaturePropertyName = "ColdJunctionTemperature";
        private double _coldJunctionTemperature;

        public const string TDTemperaturePropertyName = "TDTemperature";
        private double _tdTemperature;

        public const string TDRemainingHeatingTimePropertyName = "TDRemainingHeatingTime";
        private double _tdRemainingHeatingTime;

        public const string CoolingDeviceRemainingHeatingTimePropertyName = "CoolingDeviceRemainingHeatingTime";
        private double _coolingDeviceRemainingHeatingTime;

        public const string StateFlagPropertyName = "StateFlag";
        private int _stateFlag;

        public const string StagePropertyName = "Stage";
        private int _stage;

        public const string AnnealingPropertyName = "Annealing";
        private int _annealing;

        public const string TDHeatingPropertyName = "TDHeating";
        private int _tdHeating;

        public const string CoolingDeviceHeatingPropertyName = "CoolingDeviceHeating";
        private int _coolingDeviceHeating;

        public const string CoolingDeviceCoolingPropertyName = "CoolingDeviceCooling";
        private int _coolingDeviceCooling;

        public const string CoolingDeviceTemperatureControlledPropertyName = "CoolingDeviceTemperatureControlled";
        private double _coolingDeviceTemperatureControlled;

        public const string VersionPropertyName = "Version";
        /// <summary>
        /// The version is kept as text, not as the raw four-byte array.
        /// </summary>
        private string _version;
        /// <summary>
        /// Changing this property raises a notification under "Periphery".
        /// </summary>
        public int Periphery
        {
            get => _periphery;
            set => SetProperty(ref _periphery, value, PeripheryPropertyName);
        }

        /// <summary>
        /// The alias names the measured property this controlled value belongs to.
        /// </summary>
        [ControlledParameter(Alias = "TransferLineTemperature")]
        public double TransferLineTemperatureControlled
        {
            get { return _transferLineTemperatureControlled; }
            set { SetProperty(ref _transferLineTemperatureControlled, value, TransferLineTemperatureControlledPropertyName); }
        }

        /// <summary>
        /// Backing field and property-name constant keep the misspelt identifier, but the constant's
        /// value is the property's own name, which change notifications carry.
        /// </summary>
        [ControlledParameter(Alias = "TDTemperature")]
        public double TDTemperatureControlled
        {
            get { return _tdTeperatureControlled; }
            set { SetProperty(ref _tdTeperatureControlled, value, TDTeperatureControlledPropertyName); }
        }


        /// <summary>
        /// Set from outside. CrashConverter does not assign it.
        /// </summary>
        public string Crash
        {
            get { return _crash; }
            set
            {
                SetProperty(ref _crash, value, CrashPropertyName);
            }
        }
        /// <summary>
        /// Set by CrashConverter to true for any nonzero code.
        /// </summary>
        public bool CrashWrong
        {
            get { return _crashWrong; }
            set
            {
                SetProperty(ref _crashWrong, value, CrashWrongPropertyName);
            }
        }
        /// <summary>
        /// Always set together with CrashWrong and to the same value.
        /// </summary>
        public bool CrashExists
        {
            get { return _crashExists; }
            set
            {
                SetProperty(ref _crashExists, value, CrashExistsPropertyName);
            }
        }
        /// <summary>
        /// Stored as an int with no range check.
        /// </summary>
        public int DeviceType
        {
            get => _deviceType;
            set
            {                 
                SetProperty(ref _deviceType, value, DeviceTypePropertyName); 
            }
        }
        /// <summary>
        /// Stored as an int with no range check.
        /// </summary>
        public int CurrentIsotherm
        {
            get => _currentIsotherm;
            set
            {
                SetProperty(ref _currentIsotherm, value, CurrentIsothermPropertyName);
            }
        }
        public double CoolingDeviceTemperature
        {
            get => _coolingDeviceTemperature;
            set => SetProperty(ref _coolingDeviceTemperature, value, CoolingDeviceTemperaturePropertyName);
        }
        public double TransferLineTemperature
        {
            get => _transferLineTemperature;
            set
            {
                SetProperty(ref _transferLineTemperature, value, TransferLineTemperaturePropertyName);
            }
        }
        public double ColdJunctionTemperature
        {
            get => _coldJunctionTemperature;
            set => SetProperty(ref _coldJunctionTemperature, value, ColdJunctionTemperaturePropertyName);
        }
        public double TDTemperature
        {
            get => _tdTemperature;
            set
            {
                SetProperty(ref _tdTemperature, value, TDTemperaturePropertyName);
            }
        }
        public double TDRemainingHeatingTime
        {
            get => _tdRemainingHeatingTime;
            set => SetProperty(ref _tdRemainingHeatingTime, value, TDRemainingHeatingTimePropertyName);
        }
        public double CoolingDeviceRemainingHeatingTime
        {
            get => _coolingDeviceRemainingHeatingTime;
            set => SetProperty(ref _coolingDeviceRemainingHeatingTime, value, CoolingDeviceRemainingHeatingTimePropertyName);
        }
        /// <summary>
        /// The whole flag value is stored first, and then one bit is pulled out into each derived
        /// property. For example, 0x0B gives Stage 1, Annealing 1, TDHeating 0,
        /// CoolingDeviceHeating 1 and CoolingDeviceCooling 0.
        /// </summary>
        public int StateFlag
        {
            get => _stateFlag;
            set
            {
                SetProperty(ref _stateFlag, value, StateFlagPropertyName);
                // Each mask-and-shift yields 0 or 1. Bits 5 to 7 are not used.
                Stage = value & 0x01;
                Annealing = (value & 0x02) >> 1;
                TDHeating = (value & 0x04) >> 2;
                CoolingDeviceHeating = (value & 0x08) >> 3;
                CoolingDeviceCooling = (value & 0x10) >> 4;
            }
        }
        /// <summary>
        /// Normally written only as bit 0 of StateFlag. Setting it directly does not change
        /// StateFlag.
        /// </summary>
        public int Stage
        {
            get => _stage;
            set
            {
                SetProperty(ref _stage, value, StagePropertyName);
            }
        }
        /// <summary>
        /// Derived from bit 1 of StateFlag.
        /// </summary>
        public int Annealing
        {
            get => _annealing;
            set
            {
                SetProperty(ref _annealing, value, AnnealingPropertyName);
            }
        }
        /// <summary>
        /// Derived from bit 2 of StateFlag.
        /// </summary>
        public int TDHeating
        {
            get => _tdHeating;
            set
            {
                SetProperty(ref _tdHeating, value, TDHeatingPropertyName);
            }
        }
        /// <summary>
        /// Derived from bit 3 of StateFlag.
        /// </summary>
        public int CoolingDeviceHeating
        {
            get => _coolingDeviceHeating;
            set
            {
                SetProperty(ref _coolingDeviceHeating, value, CoolingDeviceHeatingPropertyName);
            }
        }
        /// <summary>
        /// Derived from bit 4 of StateFlag.
        /// </summary>
        public int CoolingDeviceCooling
        {
            get => _coolingDeviceCooling;
            set
            {
                SetProperty(ref _coolingDeviceCooling, value, CoolingDeviceCoolingPropertyName);
            }
        }

        /// <summary>
        /// No alias attribute is applied here, unlike the other two controlled temperatures.
        /// </summary>
        public double CoolingDeviceTemperatureControlled
        {
            get { return _coolingDeviceTemperatureControlled; }
            set
            {
                SetProperty(ref _coolingDeviceTemperatureControlled, value, CoolingDeviceTemperatureControlledPropertyName);
            }
        }

        /// <summary>
        /// Text form of the device version.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value, VersionPropertyName); }
        }
    }
}
