/*
 * Holds one cell's mode settings as five byte fields: NumCell, Range, Temperature, AutoZero and
 * AutozeroAtStart. Serialize moves them through the wrapper in that order and raises Updated after
 * a read through a ReaderWrapper. The constructor binds the packet to a cell, and the private
 * NumCell setter keeps outside code from changing it afterwards. SubId exposes that cell so
 * ISubIdPacket consumers can tell the packets apart. The four settings carry ModeParameter.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// The mode
    /// </summary>
    class ModePacket : NotifyPropertyChanged, IUpdatablePacket, ISubIdPacket
    {
        #region Private fields

        /// <summary>
        /// Id defaults to 3, is not part of the serialized body and can be reassigned publicly.
        /// </summary>
        private byte _id = 3;
        private byte _range;
        private byte _temperature;
        private byte _autoZero;
        private byte _autozeroAtStart;
        private byte _numCell;

        #endregion

        #region Constructors

        /// <summary>
        /// This is the only way to set NumCell from outside the class; with no parameterless
        /// constructor, every instance starts with a given cell value.
        /// </summary>
        public ModePacket(byte numCell)
        {
            NumCell = numCell;
        }

        #endregion

        #region IPacket implementation

        public void Serialize(Wrapper wrapper)
        {
            // A read through a ReaderWrapper can still overwrite NumCell here, because the setter
            // lambda runs inside the class and can use the private setter.
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => Range, val => Range = val);
            wrapper.AsByte(() => Temperature, val => Temperature = val);
            wrapper.AsByte(() => AutoZero, val => AutoZero = val);
            wrapper.AsByte(() => AutozeroAtStart, val => AutozeroAtStart = val);
            
            //если это чтение считанного пакета, то сигнализируем об обновлении
            if (wrapper is ReaderWrapper)
            {
                // This fires only after all five fields have been read.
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

        [ModeParameter]
        public byte Range
        {
            get { return _range; }
            set { SetProperty(ref _range, value); }
        }

        [ModeParameter]
        public byte Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value); }
        }

        [ModeParameter]
        public byte AutoZero
        {
            get { return _autoZero; }
            set { SetProperty(ref _autoZero, value); }
        }

        [ModeParameter]
        public byte AutozeroAtStart
        {
            get { return _autozeroAtStart; }
            set { SetProperty(ref _autozeroAtStart, value); }
        }

        [IgnoreParameter]
        public byte NumCell
        {
            get { return _numCell; }
            // The setter is private, so NumCell changes only through the constructor or Serialize.
            private set { SetProperty(ref _numCell, value); }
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

        /// <summary>
        /// SubId mirrors NumCell, so it equals the constructor argument until a read replaces it.
        /// </summary>
        public byte SubId { get { return NumCell; } }
    }
}
