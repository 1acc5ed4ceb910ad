/*
 * Carries the evaporator method as one packet through a Wrapper. Serialize walks every field in a
 * fixed order, handing each to the wrapper as a getter and setter pair: the five TD stages, then
 * the three cooling-device stages, then the scalar settings. Every double passes through AsTenths,
 * so the wire holds rounded tenths, and TDMode goes as a single byte. When the wrapper is a
 * ReaderWrapper, the stage arrays are rebuilt first and Updated is raised once every field is set.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    /// <summary>
    /// The method sent to the evaporator: the TD programme (five stages), the cooling-device
    /// programme (three stages), then the transfer-line and annealing settings. Temperatures,
    /// times and speeds travel as signed 16-bit tenths, as in ParametersPacket; TDMode as a byte.
    /// </summary>
    public class MethodPacketWritable : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte ID = 0x04;

        /// <summary>
        /// These counts fix the packet layout: a ReaderWrapper gets arrays of exactly these sizes,
        /// and every later field sits after the stages they count, so changing either shifts the
        /// rest of the packet.
        /// </summary>
        public const int TDStagesCount = 5;
        public const int CoolingDeviceStagesCount = 3;

        public class ProgramStage
        {
            public double Temperature { get; set; }
            public double Time { get; set; }
            public double Speed { get; set; }
        }

        public virtual byte Id => ID;
        public byte MaxLength { get; private set; }

        public event EventHandler Updated;

        /// <summary>
        /// A caller may assign an array of another length, and Serialize then walks that many
        /// stages, so the arrays must keep TDStagesCount and CoolingDeviceStagesCount entries for
        /// the packet to keep its size.
        /// </summary>
        public ProgramStage[] TDTemperature { get; set; } = CreateStages(TDStagesCount);
        public ProgramStage[] CoolingDeviceTemperature { get; set; } = CreateStages(CoolingDeviceStagesCount);
        public double TransferLineHeatingTemperature { get; set; }
        public double TransferLineHeatingTimeOffset { get; set; }
        public double CollingDeviceCoolingTemp { get; set; }
        public double TDAnnealingTemperature { get; set; }
        public double TDAnnealingTime { get; set; }
        public byte TDMode { get; set; }
        public double TransferLineAnnealingTemperature { get; set; }
        public double TransferLineAnnealingHeatingSpeed { get; set; }
        public double CoolingDeviceAnnealingTemperature { get; set; }
        public double CoolingDeviceAnnealingHeatingSpeed { get; set; }
        public double TDAnnealingHeatingSpeed { get; set; }

        private static ProgramStage[] CreateStages(int count)
        {
            var stages = new ProgramStage[count];
            for (var i = 0; i < count; i++)
                stages[i] = new ProgramStage();
            return stages;
        }

        public void Serialize(Wrapper wrapper)
        {
            if (wrapper is ReaderWrapper)
            {
                // Fresh stages for a ReaderWrapper, so the setters below fill new objects and
                // never change stage objects a caller still holds.
                TDTemperature = CreateStages(TDStagesCount);
                CoolingDeviceTemperature = CreateStages(CoolingDeviceStagesCount);
            }

            // The order of these calls is the field order in the packet: 34 tenths values, with
            // TDMode as the one byte after TDAnnealingTime, so moving any line changes the layout.
            SerializeStages(wrapper, TDTemperature);
            SerializeStages(wrapper, CoolingDeviceTemperature);
            AsTenths(wrapper, () => TransferLineHeatingTemperature, d => TransferLineHeatingTemperature = d);
            AsTenths(wrapper, () => TransferLineHeatingTimeOffset, d => TransferLineHeatingTimeOffset = d);
            AsTenths(wrapper, () => CollingDeviceCoolingTemp, d => CollingDeviceCoolingTemp = d);
            AsTenths(wrapper, () => TDAnnealingTemperature, d => TDAnnealingTemperature = d);
            AsTenths(wrapper, () => TDAnnealingTime, d => TDAnnealingTime = d);
            wrapper.AsByte(() => TDMode, b => TDMode = b);
            AsTenths(wrapper, () => TransferLineAnnealingTemperature, d => TransferLineAnnealingTemperature = d);
            AsTenths(wrapper, () => TransferLineAnnealingHeatingSpeed, d => TransferLineAnnealingHeatingSpeed = d);
            AsTenths(wrapper, () => CoolingDeviceAnnealingTemperature, d => CoolingDeviceAnnealingTemperature = d);
            AsTenths(wrapper, () => CoolingDeviceAnnealingHeatingSpeed, d => CoolingDeviceAnnealingHeatingSpeed = d);
            AsTenths(wrapper, () => TDAnnealingHeatingSpeed, d => TDAnnealingHeatingSpeed = d);

            if (wrapper is ReaderWrapper)
            {
                // Raised only for a ReaderWrapper and only after every field is set, so handlers
                // see a complete method.
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each stage gives temperature, time and speed, in that order.
        /// </summary>
        private static void SerializeStages(Wrapper wrapper, ProgramStage[] stages)
        {
            foreach (var stage in stages)
            {
                AsTenths(wrapper, () => stage.Temperature, d => stage.Temperature = d);
                AsTenths(wrapper, () => stage.Time, d => stage.Time = d);
                AsTenths(wrapper, () => stage.Speed, d => stage.Speed = d);
            }
        }

        /// <summary>
        /// Writing multiplies by ten and rounds with Math.Round's default midpoint rule, to even:
        /// 25.37 gives 254, and 12.25 gives 122.5, which rounds to 122. Reading hands the received
        /// value divided by ten to the setter.
        /// </summary>
        private static void AsTenths(Wrapper wrapper, Func<double> getter, Action<double> setter)
        {
            wrapper.AsInt16(() => Math.Round(getter() * 10), d => setter(d / 10));
        }
    }
}
