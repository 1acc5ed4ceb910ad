/*
 * Holds a command packet with two byte fields: Serialize moves NumCell and then Command through a
 * Wrapper, and when that wrapper is a ReaderWrapper it fires Updated after both fields are set, so
 * subscribers see a complete packet.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Ответ Команды
    /// </summary>
    class CommandPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        #region Private fields

        /// <summary>
        /// Id defaults to 7, stays outside the serialized body and can be changed through the
        /// public setter.
        /// </summary>
        private byte _id = 7;
        private byte _command;
        private byte _numCell;

        #endregion

        #region IPacket implementation

        public void Serialize(Wrapper wrapper)
        {
            // The call order here is the wire order, NumCell first and Command second; each call
            // gets both a getter and a setter, so this one method serves writing and reading.
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Command, anlTime => Command = anlTime);

            //если это чтение считанного пакета, то сигнализируем об обновлении
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        #endregion

        #region Public properties

        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }
        
        public byte Command
        {
            get { return _command; }
            set 
            {
                // The value is assigned and PropertyChanged is raised on every set, including when
                // an equal value is set again.
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }
        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value); }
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
