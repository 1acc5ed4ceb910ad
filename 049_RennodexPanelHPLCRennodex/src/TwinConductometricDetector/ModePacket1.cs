/*
 * Holds the mode settings of detector cell 1: range, target temperature and two auto-zero flags.
 * One Serialize method handles both directions and raises Updated after a read. Instrument uses
 * Range to scale the cell's raw signal and Temperature as the cell's target. ModePacket2 differs
 * only in NumCell.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class ModePacket1 : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        private byte _range;

        private double _temperature;

        private byte _autoZero;

        private byte _autozeroAtStart;

        private byte _numCell;

        private byte _id = (int)TxPacketId.ModeCell1;

        public ModePacket1()
        {
            NumCell = 1;
        }

        /// <summary>
        /// Field order is NumCell, Range, Temperature, AutoZero, AutozeroAtStart. Every field,
        /// Temperature included, goes through AsByte.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Range, val => Range = val);
            wrapper.AsByte(() => Temperature, val => Temperature = val);
            wrapper.AsByte(() => AutoZero, val => AutoZero = val);
            wrapper.AsByte(() => AutozeroAtStart, val => AutozeroAtStart = val);
            
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        [IgnoreParameter]
        public byte Id { get => _id; set => _id = value; }

        [AssignedParameter]
        public byte Range { get => _range; set => SetProperty(ref _range, value); }

        [AssignedParameter]
        public double Temperature { get => _temperature; set => SetProperty(ref _temperature, value); }

        [AssignedParameter]
        public byte AutoZero { get => _autoZero; set => SetProperty(ref _autoZero, value); }

        [AssignedParameter]
        public byte AutozeroAtStart { get => _autozeroAtStart; set => SetProperty(ref _autozeroAtStart, value); }

        /// <summary>
        /// The setter is protected, so only the constructors here and in ModePacket2 set the cell
        /// number; SubId returns it.
        /// </summary>
        [IgnoreParameter]
        public byte NumCell { get => _numCell; protected set => SetProperty(ref _numCell, value); }

        public event Action<IUpdatablePacket> Updated;
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this);
        }

        public byte SubId => NumCell;
    }
}
