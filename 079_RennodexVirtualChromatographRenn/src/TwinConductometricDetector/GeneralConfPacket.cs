/*
 * Holds a general configuration as four byte fields, NumCell, Pump, LeakEnable and EnableCells,
 * which the wrapper moves in that order; Updated is raised after a read through a ReaderWrapper.
 * Unlike the other packets, its Id is a constant, and both Serialize and Id are explicit interface
 * members. They can therefore be reached only through IBinarySerializable and IPacket references,
 * not through a GeneralConfPacket variable. The class does not implement ISubIdPacket.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Общая конфигурация
    /// </summary>
    class GeneralConfPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        #region Private fields
        /// <summary>
        /// The Id is fixed at 8 with no setter, so it cannot be changed at run time the way the
        /// other packets' Ids can.
        /// </summary>
        private const byte Id = 8;
        private byte _numCell;
        private byte _pump;
        private byte _leakEnable;
        private byte _enableCells;
        #endregion

        /// <summary>
        /// This is an explicit implementation, so calling Serialize on a GeneralConfPacket-typed
        /// variable does not compile and the packet has to be used through the interface.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Pump , b => Pump = b);
            wrapper.AsByte(() => LeakEnable, b => LeakEnable = b);
            wrapper.AsByte(() => EnableCells, b => EnableCells = b);

            //если это чтение считанного пакета, то сигнализируем об обновлении
            if (wrapper is ReaderWrapper)
            {
                // This fires only on reads and only after all four fields are set.
                RaiseUpdated();
            }
        }

        #region IPacket impkemenetation

        /// <summary>
        /// This returns the private constant, because the class has no public Id property.
        /// </summary>
        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion

        #region Public properties
        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }

        public byte Pump
        {
            get { return _pump; }
            set { SetProperty(ref _pump, value); }
        }

        public byte LeakEnable
        {
            get { return _leakEnable; }
            set { SetProperty(ref _leakEnable, value); }
        }

        public byte EnableCells
        {
            get { return _enableCells; }
            set { SetProperty(ref _enableCells, value); }
        }
        #endregion
        #region IUpdatablePacket implementation

        public event Action<IUpdatablePacket> Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
            {
                handler(this);
            }
        }

        #endregion
    }
}
