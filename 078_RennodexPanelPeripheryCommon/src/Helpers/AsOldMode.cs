using System;
using Rennodex.Panel.Periphery.Common.Helpers;
using Rennodex.Panel.Periphery.Common.Properties;

namespace Rennodex.Panel.Periphery.Common.Helpers
{
    /// <summary>
    /// Autosampler mode settings, with each property raising a change notification when it is set.
    /// </summary>
    [Serializable]
    public class AsOldMode : NotifyPropertyChanged
    {
        /// Номер дозатора
        private byte _channel;
        /// Номер первого флакона
        private int _firstVial;
        /// Номер последнего флакона
        private int _lastVial;
        /// Объем пробы
        private double _volume;
        /// Скорость откачки
        private int _fillSpeed;
        /// Скорость дозирования
        private int _inputSpeed;
        /// Время промывки
        private int _rinseTime;
        /// Задержка впрыска
        private int _injectionTime;
        /// Число откачек
        private int _pumpingCount;
        /// Число дозирований
        private int _injectionsCount;
        /// Верхний слой
        private double _topAirVolume;
        /// Перемешивание
        private double _solventVolume;
        /// Средний слой
        private double _middleAirVolume;
        /// Нижний слой
        private double _bottomAirVolume;
        /// Цикл мойки
        private int _rinsePumpingCount;
        /// Постинжекция
        private double _rinseLinerVolume;
        /// Тип иглы
        private int _syringeType;
        /// Номер флакона
        private int _vialNumber;
        /// Число выполненных внесений
        private int _processedInjectionsCount;
        /// Промывка - флаконы/верхний слой
        private RinseType _rinseType;

        /// Код метода
        public string ModeId { get => _modeId; set => SetProperty(ref _modeId, value); }
        /// Имя метода
        public string ModeName { get => _modeName; set => SetProperty(ref _modeName, value); }
        /// Номер дозатора
        public byte Channel { get => _channel; set => SetProperty(ref _channel, value); }
        /// Номер первого флакона
        public int FirstVial { get => _firstVial; set => SetProperty(ref _firstVial, value); }
        /// Номер последнего флакона
        public int LastVial { get => _lastVial; set => SetProperty(ref _lastVial, value); }
        /// Объем пробы
        public double Volume { get => _volume; set => SetProperty(ref _volume, value); }
        /// Скорость откачки
        public int FillSpeed { get => _fillSpeed; set => SetProperty(ref _fillSpeed, value); }
        /// Скорость дозирования
        public int InputSpeed { get => _inputSpeed; set => SetProperty(ref _inputSpeed, value); }
        /// Время промывки
        public int RinseTime { get => RinseType == RinseType.FromAbove ? _rinseTime : 0;
            // Setting zero switches rinsing to vials, and the getter then reports zero while
            // RinseType is not FromAbove.
            set { if (value == 0)
                    RinseType = RinseType.FromVials;
                SetProperty(ref _rinseTime, value);
            }
        }
        /// Задержка впрыска
        public int InjectionTime { get => _injectionTime; set => SetProperty(ref _injectionTime, value); }
        /// Число откачек
        public int PumpingCount { get => _pumpingCount; set => SetProperty(ref _pumpingCount, value); }
        /// Число дозирований
        public int InjectionsCount { get => _injectionsCount; set => SetProperty(ref _injectionsCount, value); }
        /// Верхний слой
        public double TopAirVolume { get => _topAirVolume; set => SetProperty(ref _topAirVolume, value); }
        /// Перемешивание
        public double SolventVolume { get => _solventVolume; set => SetProperty(ref _solventVolume, value); }
        /// Средний слой
        public double MiddleAirVolume { get => _middleAirVolume; set => SetProperty(ref _middleAirVolume, value); }
        /// Нижний слой
        public double BottomAirVolume { get => _bottomAirVolume; set => SetProperty(ref _bottomAirVolume, value); }
        /// Цикл мойки
        public int RinsePumpingCount { get => RinseType == RinseType.FromVials ? _rinsePumpingCount : 0;
            // Setting zero switches rinsing to the top layer, so RinseTime and RinsePumpingCount
            // act as two sides of one switch.
            set { if (value == 0)
                    RinseType = RinseType.FromAbove;
                SetProperty(ref _rinsePumpingCount, value);
            }
        }
        /// Постинжекция
        public double RinseLinerVolume { get => _rinseLinerVolume; set => SetProperty(ref _rinseLinerVolume, value); }
        /// Тип иглы
        public int SyringeType { get => _syringeType; set => SetProperty(ref _syringeType, value); }
        /// Номер флакона
        public int VialNumber { get => _vialNumber; set => SetProperty(ref _vialNumber, value); }
        /// Число выполненных внесений
        public int ProcessedInjectionsCount { get => _processedInjectionsCount; set => SetProperty(ref _processedInjectionsCount, value); }
        /// Промывка - флаконы/верхний слой
        public RinseType RinseType { get => _rinseType; set => SetProperty(ref _rinseType, value); }

        /// Код метода
        private string _modeId = Guid.NewGuid().ToString("B");
        /// Имя метода
        private string _modeName = Resources.ModeName_Default;
    }
}
