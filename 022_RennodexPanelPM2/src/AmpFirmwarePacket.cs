/*
 * Carries one block of amplifier firmware under packet id 0xFC: a counter byte followed by the
 * data bytes. Both are written or read through the same Serialize pass, depending on the wrapper's
 * direction. Property changes go through SetProperty, and a completed read raises Updated so
 * listeners can react to the newly filled values.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    public class AmpFirmwarePacket : NotifyPropertyChanged, IPacket<byte>
    {
        private const byte Id = 0xFC;

        public string CounterPropertyName = "Counter";
        private byte _counter;

        /// <summary>
        /// Номер пакета
        /// </summary>
        public byte Counter
        {
            get { return _counter; }
            set { SetProperty(ref _counter, value, CounterPropertyName); }
        }

        public string DataPropertyName = "Data";
        private byte[] _data;

        /// <summary>
        /// Данные файла прошивки
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value, DataPropertyName); }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Counter, b => Counter = b);
            // The byte count comes from the current Data array, so Data must already hold an array
            // of the expected length before a read; a null Data throws here.
            wrapper.AsBytes(Data.Length, () => Data, bytes => Data = bytes);

            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public event EventHandler Updated;

        protected virtual void RaiseUpdated()
        {
            var handler = Updated;
            handler?.Invoke(this, EventArgs.Empty);
        }

        #region IPacket<byte> Members

        byte IPacket<byte>.Id => Id;

        byte IPacket<byte>.MaxLength => this.Length();

        #endregion
    }
}
