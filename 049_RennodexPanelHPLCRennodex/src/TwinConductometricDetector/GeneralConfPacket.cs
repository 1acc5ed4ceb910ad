/*
 * General configuration packet for the twin conductometric detector, with a constant id of 8.
 * Serialize and IPacket.Id are explicit interface implementations, so they can be reached only
 * through the interface types. Serialize covers four bytes in order (cell number, pump, leak
 * enable, enabled cells) and raises Updated after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    /*
     * Общие настройки
     */
    public class GeneralConfPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        /// <summary>
        /// Because this is a compile-time constant, the id cannot be changed on an instance, unlike
        /// the settable ids of the other detector packets.
        /// </summary>
        private const byte Id = 8;

        private byte _numCell;
        private byte _pump;
        private byte _leakEnable;
        private byte _enableCells;

        #region IBinarySerializable Members

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Pump, b => Pump = b);
            wrapper.AsByte(() => LeakEnable, b => LeakEnable = b);
            wrapper.AsByte(() => EnableCells, b => EnableCells = b);

            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion

        /// <summary>
        /// Serialized first but marked IgnoreParameter, while the three bytes after it are assigned
        /// parameters.
        /// </summary>
        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
        }

        [AssignedParameter]
        public byte Pump
        {
            get { return _pump; }
            set { SetProperty(ref _pump, value); }
        }

        [AssignedParameter]
        public byte LeakEnable
        {
            get { return _leakEnable; }
            set { SetProperty(ref _leakEnable, value); }
        }

        [AssignedParameter]
        public byte EnableCells
        {
            get { return _enableCells; }
            set { SetProperty(ref _enableCells, value); }
        }

        #region Events

        public event Action<IUpdatablePacket> Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
                handler(this);
        }

        #endregion
    }
}
