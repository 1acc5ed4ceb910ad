/*
 * Holds one calibration record of six fields and moves it through a Wrapper in both directions.
 * Serialize hands the wrapper a getter and a setter for each field, so the same method serves
 * reading and writing. When the wrapper is a ReaderWrapper, the Updated event fires once the last
 * field has been assigned. Each property setter goes through SetProperty with its matching name
 * constant, so bound views see changes field by field, while Updated marks the whole packet.
 */
#region

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class CalibPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Internal rather than private, so other code in the assembly can refer to CalibPacket.Id
        /// directly; the explicit IPacket.Id below returns this same value.
        /// </summary>
        internal const byte Id = 0x07;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        /// <summary>
        /// The six fields are handed over one call at a time in this sequence: a byte, two unsigned
        /// 16-bit values, a signed 32-bit count, then two more unsigned 16-bit values.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => this.State, b => this.State = b);
            wrapper.AsUInt16(() => this.ZeroPeakStep, u => this.ZeroPeakStep = u);
            wrapper.AsUInt16(() => this.RedPeakStep, u => this.RedPeakStep = u);
            wrapper.AsInt32(() => this.CntStepfromZero, i => this.CntStepfromZero = i);
            wrapper.AsUInt16(() => this.ZeroPeakBegin, u => this.ZeroPeakBegin = u);
            wrapper.AsUInt16(() => this.ZeroPeakEnd, u => this.ZeroPeakEnd = u);
            // Updated is raised only on the reading side, after all six setters have run, so a
            // handler never sees a half-filled packet; writing raises nothing.
            if (wrapper as ReaderWrapper != null)
            {
                if (this.Updated != null) this.Updated(this);
            }
        }

        /// <summary>
        /// Listeners receive the packet itself as the argument; with no subscriber, the null check
        /// above skips the call.
        /// </summary>
        public event Action<IPacket> Updated;
        #region State
        
        [MeasuredParameter(Alias = "State")]
        public byte State
        {
            get { return this._state; }
            set { this.SetProperty(ref this._state, value, StatePropertyName); }
        }
        public const string StatePropertyName = "State";
        private byte _state;
        #endregion
        #region ZeroPeakStep
        
        [MeasuredParameter(Alias = "ZeroPeakStep")]
        public ushort ZeroPeakStep
        {
            get { return this._zeroPeakStep; }
            set { this.SetProperty(ref this._zeroPeakStep, value, ZeroPeakStepPropertyName); }
        }
        public const string ZeroPeakStepPropertyName = "ZeroPeakStep";
        private ushort _zeroPeakStep;
        #endregion
        #region RedPeakStep
        
        [MeasuredParameter(Alias = "RedPeakStep")]
        public ushort RedPeakStep
        {
            get { return this._redPeakStep; }
            set { this.SetProperty(ref this._redPeakStep, value, RedPeakStepPropertyName); }
        }
        public const string RedPeakStepPropertyName = "RedPeakStep";
        private ushort _redPeakStep;
        #endregion
        #region CntStepfromZero
        
        [MeasuredParameter(Alias = "CntStepfromZero")]
        public int CntStepfromZero
        {
            get { return this._cntStepfromZero; }
            set { this.SetProperty(ref this._cntStepfromZero, value, CntStepfromZeroPropertyName); }
        }
        public const string CntStepfromZeroPropertyName = "CntStepfromZero";
        private int _cntStepfromZero;
        #endregion
        #region ZeroPeakBegin
        
        [MeasuredParameter(Alias = "ZeroPeakBegin")]
        public ushort ZeroPeakBegin
        {
            get { return this._zeroPeakBegin; }
            set { this.SetProperty(ref this._zeroPeakBegin, value, ZeroPeakBeginPropertyName); }
        }
        public const string ZeroPeakBeginPropertyName = "ZeroPeakBegin";
        private ushort _zeroPeakBegin;
        #endregion
        #region ZeroPeakEnd
        
        [MeasuredParameter(Alias = "ZeroPeakEnd")]
        public ushort ZeroPeakEnd
        {
            get { return this._zeroPeakEnd; }
            set { this.SetProperty(ref this._zeroPeakEnd, value, ZeroPeakEndPropertyName); }
        }
        public const string ZeroPeakEndPropertyName = "ZeroPeakEnd";
        private ushort _zeroPeakEnd;
        #endregion
    }
}
