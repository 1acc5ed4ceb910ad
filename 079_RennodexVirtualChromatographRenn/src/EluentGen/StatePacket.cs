/*
 * Status block with identifier 0x03 decoded from the device: state, error code, analysis time,
 * measured cell current and a pump flag, each exposed as a measured parameter. Device.IsReady
 * reads only ErrorCode from it.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class StatePacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x03;
        private byte _state;
        private byte _errorCode;
        private ushort _analysisTime;
        private double _currentCell;
        private byte _pumpEn;

        #region IBinarySerializable

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => State, b => State = b);
            wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
            // AnalysisTime is the raw 16-bit value with no scaling.
            wrapper.AsUInt16(() => AnalysisTime, u => AnalysisTime = u);
            // Current is carried in tenths like ConfigPacket.I_Cell: a raw 87 becomes 8.7, and 10d
            // keeps the division from truncating it to 8.
            wrapper.AsUInt16(() => CurrentCell*10, u => CurrentCell = u/10d);
            wrapper.AsByte(() => PumpEN, b => PumpEN = b);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }

        public string StatePropertyName = "State";

        [MeasuredParameter]
        public byte State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, StatePropertyName); }
        }

        public string ErrorCodePropertyName = "ErrorCode";

        [MeasuredParameter]
        public byte ErrorCode
        {
            // Any nonzero value makes Device.IsReady false.
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value, ErrorCodePropertyName); }
        }

        public string AnalysisTimePropertyName = "AnalysisTime";

        [MeasuredParameter]
        public ushort AnalysisTime
        {
            get { return _analysisTime; }
            set { SetProperty(ref _analysisTime, value, AnalysisTimePropertyName); }
        }

        public string CurrentCellPropertyName = "CurrentCell";

        [MeasuredParameter]
        public double CurrentCell
        {
            get { return _currentCell; }
            set { SetProperty(ref _currentCell, value, CurrentCellPropertyName); }
        }

        public string PumpENPropertyName = "PumpEN";

        [MeasuredParameter]
        public byte PumpEN
        {
            get { return _pumpEn; }
            set { SetProperty(ref _pumpEn, value, PumpENPropertyName); }
        }
        #endregion
    }
}
