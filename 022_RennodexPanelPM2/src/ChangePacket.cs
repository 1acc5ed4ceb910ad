using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// В пакет 7 сигнала 80 включаются параметры (взамен старого формата):
    /// коэффициент деления расходомера 1 (3 байта), относительная ошибка определе -
    /// ния расхода 1 (2 байта), коэффициент деления расходомера 2 (3 байта), коэф-
    /// фициент деления расходомера 3 (3 байта), коэффициент деления расходомера 4
    /// (3 байта), коэффициент деления расходомера воздуха0 (3 байта), коэффициент
    /// деления расходомера водорода0 (3 байта), коэффициент деления расходомера
    /// АЗС0 (3 байта), калибровочный коэффициент шкалы детектора 1 (2 байта), ка -
    /// либровочный коэффициент шкалы детектора 2 (2 байта), калибровочный коэффи -
    /// циент детектора НПд (2 байта), калибровочный коэффициент детектора ТП800V
    /// (2 байта), резервные (4 байта)
    /// </summary>
    public class ChangePacket : NotifyPropertyChanged, IPacket<byte>
    {

        private const byte Id = 0x4F;

        private byte _index;
        private ushort _value;


        /// <summary>
        /// One index byte followed by a raw 16-bit value, with no scaling. Updated fires only after
        /// a read.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Index, b => Index = b);
            wrapper.AsUInt16(() => Value, d => Value = d);

            
            if (wrapper is ReaderWrapper)
            {
                PacketHelper.RaiseUpdated(Updated, this);
            }
        }


        /// <summary>
        /// Событие изменения пакета после чтения из FLASH
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Picks the parameter that Value applies to. No range is checked here.
        /// </summary>
        public byte Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        /// <summary>
        /// Sent as is. The caller supplies the already-encoded number.
        /// </summary>
        public ushort Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        byte IPacket<byte>.Id => Id;
        static readonly byte MaxLength = new Lazy<byte>(() => new ChangePacket().Length()).Value;
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
