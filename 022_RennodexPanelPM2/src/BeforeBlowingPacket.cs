using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Сигнал 78 – просмотр и изменение параметров подготовки прибора к анализу
    /// </summary>
    public class BeforeBlowingPacket : NotifyPropertyChanged, IPacket<byte>
    {

        /// <summary>
        /// Продувка в начале выполнения теста
        /// </summary>
        private byte _blowingAtStart;
        /// <summary>
        /// Продувка в начале выполнения теста
        /// </summary>
        public byte BlowingAtStart
        {
            // Serialized as a single raw byte.
            get => _blowingAtStart;
            set => SetProperty(ref _blowingAtStart, value);
        }

        /// <summary>
        /// Время продувки
        /// </summary>
        private double _blowingTime;

        /// <summary>
        /// Время продувки
        /// </summary>
        public double BlowingTime
        {
            // Stored as BlowingTime × 60 in an unsigned 16-bit field. Example: 2.5 becomes 150. A
            // read gives 150 / 60 = 2.5.
            get => _blowingTime;
            set => SetProperty(ref _blowingTime, value);
        }

        /// <summary>
        /// Темепратура
        /// </summary>
        private double _ovenTemperature;

        /// <summary>
        /// Темепратура
        /// </summary>
        public double OvenTemperature
        {
            // Scaled by 10 on the wire. Example: 120.5 is sent as 1205.
            get => _ovenTemperature;
            set => SetProperty(ref _ovenTemperature, value);
        }

        /// <summary>
        /// Подпитка 1
        /// </summary>
        private double _makeupGas1;

        /// <summary>
        /// Подпитка 1
        /// </summary>
        public double MakeupGas1
        {
            // Scaled by 10 on the wire, like the other makeup gases, hydrogen and air.
            get => _makeupGas1;
            set => SetProperty(ref _makeupGas1, value);
        }
        /// <summary>
        /// Подпитка 2
        /// </summary>
        private double _makeupGas2;
        public double MakeupGas2
        {
            get => _makeupGas2;
            set => SetProperty(ref _makeupGas2, value);
        }
        /// <summary>
        /// Подпитка 3
        /// </summary>
        private double _makeupGas3;
        /// <summary>
        /// Подпитка 3
        /// </summary>
        public double MakeupGas3
        {
            get => _makeupGas3;
            set => SetProperty(ref _makeupGas3, value);
        }
        /// <summary>
        /// Подпитка 4
        /// </summary>
        private double _makeupGas4;
        public double MakeupGas4
        {
            get => _makeupGas4;
            set => SetProperty(ref _makeupGas4, value);
        }

        /// <summary>
        /// Водороп
        /// </summary>
        private double _hydrogen;
        public double Hydrogen
        {
            get => _hydrogen;
            set => SetProperty(ref _hydrogen, value);
        }
        /// <summary>
        /// Воздух
        /// </summary>
        private double _air;
        public double Air
        {
            get => _air;
            set => SetProperty(ref _air, value);
        }

        /// <summary>
        /// Wire order is: purge flag, time, oven temperature, makeup 1-4, hydrogen, air. Reordering
        /// changes the layout.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            /// <summary>
            /// Продувка в начале выполнения теста
            /// </summary> 
            wrapper.AsByte(() => BlowingAtStart, b => BlowingAtStart = b);

            /// <summary>
            /// Время продувки
            /// </summary>
            wrapper.AsUInt16(()=> BlowingTime * 60, d=> BlowingTime = d / 60);

            /// <summary>
            /// Температура
            /// </summary> 
            wrapper.AsUInt16(() => OvenTemperature * 10, d=> OvenTemperature = d / 10);
            /// <summary>
            /// подпитка 1
            /// </summary>
            wrapper.AsUInt16(() => MakeupGas1 * 10, d => MakeupGas1 = d / 10);
            /// <summary>
            /// АЗС Подпитка 2   
            /// </summary>
            wrapper.AsUInt16(() => MakeupGas2 * 10, d => MakeupGas2 = d / 10);
            /// <summary>
            /// АЗС Подпитка 3
            /// </summary>
            wrapper.AsUInt16(() => MakeupGas3 * 10, d => MakeupGas3 = d / 10);
            // Makeup 4 follows makeup 3 with the same ×10 scaling.
            wrapper.AsUInt16(() => MakeupGas4 * 10, d => MakeupGas4 = d / 10);
            /// <summary>
            /// Водород
            /// </summary>
            wrapper.AsUInt16(() => Hydrogen * 10, d => Hydrogen = d / 10);
            /// <summary>
            /// Воздух
            /// </summary>
            wrapper.AsUInt16(() => Air * 10, d => Air = d / 10);


            // Updated is raised only after reading, never after writing.
            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }

        /// <summary>
        /// Событие изменения пакета после чтения из FLASH
        /// </summary>
        public event EventHandler Updated;


        private const int Id = 0x4D;

        static readonly byte MaxLength = new Lazy<byte>(() => new BeforeBlowingPacket().Length()).Value;
        byte IPacket<byte>.Id => Id;
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
