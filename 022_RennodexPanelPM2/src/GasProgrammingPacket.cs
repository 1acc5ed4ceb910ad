/*
 * Models the programmable settings of one gas-flow regulator: the regulator code, a division
 * factor and nine programming values, moved through a Wrapper in one fixed order by Serialize.
 * Several instances can exist side by side, one per regulator. SelectPacket peeks at the regulator
 * byte of incoming data to pick the matching instance, and IsEqualsWith treats two packets as the
 * same when their regulators match. Updated is raised after a read so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Сигнал 79 – просмотр и изменение программируемых параметров расхода
    /// газа(пакет данных 79)
    /// </summary>
    public class GasProgrammingPacket : NotifyPropertyChanged, IExtraIdPacket<byte>, IPacket<byte>
    {
        /// <summary>
        /// Packet identifier returned through IPacket&lt;byte&gt;.Id; every instance reports the
        /// same value, so only the regulator byte tells instances apart.
        /// </summary>
        private const int Id = 0x4E;

        private GasSensors _regulator;
        private double _divisionFactor;

        /// <summary>
        /// Sized to nine to match the loop in Serialize and the length the Programming setter
        /// enforces.
        /// </summary>
        private double[] _programming = new double[0x9];

        public IPacket<byte> SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
        {
            var regulator = GasSensors.MakeupGas1;

            // Reads the regulator byte and then steps back one byte, so the chosen packet's
            // Serialize reads it again as its first field; without the rewind every later field
            // would be shifted by one byte.
            wrapper.AsByte(() => regulator, sensors => regulator = sensors);
            wrapper.Back(1);

            // Returns null when no candidate has that regulator.
            return source.OfType<GasProgrammingPacket>().FirstOrDefault(gp => gp.Regulator == regulator);
        }

        bool IExtraIdPacket<byte>.IsEqualsWith(IPacket<byte> packet)
        {
            return packet is GasProgrammingPacket gb && gb.Regulator == this.Regulator;
        }

        /// <summary>
        /// Call order is the wire layout for both reading and writing: regulator byte, division
        /// factor in hundredths (1.25 becomes 125), then nine 16-bit programming values.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            /// <summary>
            /// 16 - Байт регулятор подпитки
            /// (1 - подпитка 1, 2 - подпитка2, 3 - подпитка 3, 4 - подпитка 4
            /// 5 - водород1, 6 - воздух, 7 - АЗС подпитка 2, 8 - АЗС подпитка 3)
            /// 17-18 - коэффициент деления
            /// 19-20 постоянный поток
            /// </summary> 
            wrapper.AsByte(() => Regulator, sensors => Regulator = sensors);
            /// <summary>
            /// Коэффициент деления
            /// </summary>
            wrapper.AsUInt16(() => DivisionFactor * 100, d => DivisionFactor = d / 100);

            // Indices 0, 3 and 6 are scaled by 60 and the rest by 10, so Programming[0] = 2.5 goes
            // out as 150 and Programming[1] = 3.2 as 32.
            for (int i = 0; i < 9; ++i)
            {
                int ii = i;
                if (i % 3 == 0)
                {
                    wrapper.AsUInt16(() => Programming[ii] * 60, d => Programming[ii] = d / 60);
                }
                else
                {
                    wrapper.AsUInt16(() => Programming[ii] * 10, d => Programming[ii] = d / 10);
                }
            }

            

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
        /// Байт регулятор подпитки
        /// (1 - подпитка 1, 2 - подпитка2, 3 - подпитка 3, 4 - подпитка 4
        /// 5 - водород1, 6 - воздух, 7 - АЗС подпитка 2, 8 - АЗС подпитка 3)
        /// </summary> 
        public GasSensors Regulator
        { 
            get => _regulator;
            set => SetProperty(ref _regulator, value);
        }

        public double DivisionFactor
        {
            get => _divisionFactor;
            set
            {
                // NaN is replaced by 0 before storing, so it is never scaled into the packet.
                if (double.IsNaN(value))
                {
                    value = 0;
                }
                SetProperty(ref _divisionFactor, value);
            }
        }

        public double[] Programming
        {
            get => _programming;
            set
            {
                // Any assigned array is normalised to exactly nine items: longer ones keep their
                // first nine, shorter ones are padded with zeros (five values gain four zeros), so
                // Serialize can always index 0 to 8.
                if (value.Length > 9)
                {
                    value = value.Take(9).ToArray();
                }
                if (value.Length < 9)
                {
                    value = Enumerable.Concat(value, new double[9 - value.Length]).ToArray();
                }
                SetProperty(ref _programming, value);
            }
        }

        byte IPacket<byte>.Id => Id;

        /// <summary>
        /// Computed once for the type by measuring a freshly built default instance.
        /// </summary>
        static readonly byte MaxLength = new Lazy<byte>(() => new GasProgrammingPacket().Length()).Value;
        byte IPacket<byte>.MaxLength => MaxLength;
    }
}
