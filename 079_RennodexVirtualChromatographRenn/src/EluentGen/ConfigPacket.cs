/*
 * Holds the settings block with identifier 0x02: three pump bytes, the cell current and a leak
 * flag, each raising a change notification when set. Serialize lists the fields in wire order and
 * raises Updated after a read. ProgramManager writes I_Cell into this packet as the program runs,
 * and Device then sends the whole packet.
 */
using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x02;
        private byte _pump;
        private byte _iPump;
        private byte _freq_Pump;
        private double _i_Cell;
        private byte _leakEnable;

        #region IBinarySerializable

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Pump, b => Pump = b);
            wrapper.AsByte(() => I_Pump, b => I_Pump = b);
            wrapper.AsByte(() => Freq_Pump, b => Freq_Pump = b);
            // I_Cell travels as a 16-bit count of tenths: 12.5 is sent as 125, and 125 read back
            // becomes 12.5; dividing by 10d avoids integer division, which would give 12.
            wrapper.AsUInt16(() => I_Cell*10, b => I_Cell = b/10d);
            wrapper.AsByte(() => LeakEnable, b => LeakEnable = b);

            // Updated is raised only when deserializing, not when this packet is written out.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        public string PumpPropertyName = "Pump";

        [ConfigParameter]
        public byte Pump
        {
            get { return _pump; }
            set { SetProperty(ref _pump, value, PumpPropertyName); }
        }

        public string I_PumpPropertyName = "I_Pump";

        [ConfigParameter]
        public byte I_Pump
        {
            get { return _iPump; }
            set { SetProperty(ref _iPump, value, I_PumpPropertyName); }
        }

        public string FreqPumpPropertyName = "Freq_Pump";

        [ConfigParameter]
        public byte Freq_Pump
        {
            get { return _freq_Pump; }
            set { SetProperty(ref _freq_Pump, value, FreqPumpPropertyName); }
        }

        #endregion

        public string I_CellPropertyName = "I_Cell";

        /// <summary>
        /// Unlike the other fields it has no ConfigParameter mark; its value is driven by
        /// ProgramManager.
        /// </summary>
        public double I_Cell
        {
            get { return _i_Cell; }
            set { SetProperty(ref _i_Cell, value, I_CellPropertyName); }
        }

        public string LEakEnablePropertyName = "LeakEnable";

        [ConfigParameter]
        public byte LeakEnable
        {
            get { return _leakEnable; }
            set { SetProperty(ref _leakEnable, value, LEakEnablePropertyName); }
        }
    }
}
