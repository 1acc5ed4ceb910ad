/*
 * Reads and writes the fixed header that starts every frame exchanged with the detector, and
 * defines the frame codes and the 824-byte frame size. Serialize drives one Wrapper in both
 * directions: a writer takes each getter and a reader calls each setter, so the same call builds
 * an outgoing header or decodes an incoming one. Subclasses pass their frame code and data size to
 * the base constructor and extend Serialize. Instrument also uses a bare instance to read just the
 * code, data size and data start of each received frame before deciding what handles it.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class HeaderPacket : NotifyPropertyChanged, IPDAPacket
    {
        private const string FromIdOut = "0x00";
        private const string ToIdOut = "0x20";
        private const int FrameHeaderSize = 24;
        /// <summary>
        /// Every frame has this fixed length, header included; Instrument reads incoming bytes in
        /// chunks of exactly this size, and MaxLength reports it.
        /// </summary>
        public const int FrameSize = 824;
        /// <summary>
        /// Codes from here down are values of the first header field. Instrument checks the public
        /// ones when it dispatches spectrum frames; the protected and private ones serve derived
        /// packets.
        /// </summary>
        protected const byte FrameConnect = 0x00;
        public const byte FrameIntensityDark = 0x01;
        public const byte FrameAbsorbanceDark = 0x02;
        public const byte FrameIntensityBlank = 0x03;
        public const byte FrameAbsorbanceBlank = 0x04;
        public const byte FrameIntensitySample = 0x05;
        public const byte FrameAbsorbanceSample = 0x06;
        protected const byte FrameShutterOn = 0x0B;
        protected const byte FrameShutterOff = 0x0C;
        protected const byte FrameFilterOn = 0x0D;
        protected const byte FrameFilterOff = 0x0E;
        protected const byte FrameDeuteriumLampOn = 0x0F;
        protected const byte FrameDeuteriumLampOff = 0x10;
        protected const byte FrameTungstenLampOn = 0x11;
        protected const byte FrameTungstenLampOff = 0x12;
        protected const byte FrameSlit = 0x13;
        protected const byte FrameDeuteriumLampStatus = 0x18;
        protected const byte FrameTungstenLampStatus = 0x19;
        private const byte FrameCalibrationParameters = 0x1E;
        protected const byte FrameSystemStatus = 0x26;
        protected const byte FrameWriteCalibrationParameters = 0x27;
        protected const byte FrameReadDataParameters = 0x28;
        protected const byte FrameWriteDataParameters = 0x29;
        private const byte FrameLampTime = 0x2A;
        private const byte FrameLampStatus = 0x2B;
        protected const byte FrameSetDeuteriumLampTimes = 0x2C;
        protected const byte FrameDiagnostics = 0x2E;
        protected const byte FrameSendDataCommand = 0x30;
        protected const byte FrameMwIntensitySample = 0x31;
        public const byte FrameMwAbsorbanceSample = 0x32;
        protected const byte FrameWriteSw1Parameters = 0x33;
        protected const byte FrameWriteSw2Parameters = 0x34;
        protected const byte FrameWriteDa1Parameters = 0x35;
        protected const byte FrameWriteDa2Parameters = 0x36;
        protected const byte FrameWriteRtParameters = 0x37;
        protected const byte FrameWriteFilterPara = 0x38;
        protected const byte FrameWriteMwParameters = 0x39;
        protected const byte FrameWriteStPara = 0x3a;
        protected const byte FrameSetTungstenLampTimes = 0x3d;
        protected const byte FrameRemoteInputWspec = 0x3f;
        protected const byte FrameReadSw1Parameters = 0x42;
        protected const byte FrameReadSw2Parameters = 0x43;
        protected const byte FrameReadDa1Parameters = 0x44;
        protected const byte FrameReadDa2Parameters = 0x45;
        protected const byte FrameReadRtParameters = 0x46;
        protected const byte FrameReadFilterPara = 0x47;
        protected const byte FrameReadMwParameters = 0x48;
        protected const byte FrameReadStPara = 0x49;
        protected const byte FrameMarkOut = 0x4F;
        protected const byte FrameFault = 0x50;
        protected const byte FrameReadMarkerPara = 0x51;
        protected const byte FrameWriteMarkerPara = 0x52;
        protected const byte FrameFaultStatus = 0x58;
        protected const byte FrameStatusInfo = 0x5B;

        private string _id;
        private uint _code;
        private string _fromId;

        string IComposite.Id => _id;

        uint IPacket.Code => _code;

        [IgnoreParameter]
        public uint Code => _code;

        public event Action<IPacket> Updated;

        long IPacket.MaxLength => FrameSize;

        public virtual void Serialize(Wrapper wrapper)
        {
            // Field order is fixed: code, data size, data start, sender id, receiver id, then a
            // 16-bit field. On write, data start and the last field are always 0 and the ids are
            // the constants above. On read, the receiver id and the last field are discarded, and
            // this is the only place that sets DataStart and the sender id.
            wrapper.AsUInt32(() => _code, v => _code = v);
            wrapper.AsUInt32(() => DataSize, v => DataSize = v);
            wrapper.AsUInt32(() => 0u, v => DataStart = v);
            wrapper.AsString(5, () => FromIdOut, v => _fromId = v);
            wrapper.AsString(5, () => ToIdOut, v => { });
            wrapper.AsUInt16(() => 0u, v => { });
        }

        [IgnoreParameter]
        public uint DataSize { get; private set; }
        /// <summary>
        /// Init zeroes Count, and otherwise only code in this assembly changes it; ConnectPacket
        /// uses it to count connect frames it has read.
        /// </summary>
        [IgnoreParameter]
        public uint Count { get; internal set; }
        [IgnoreParameter]
        public uint DataStart { get; private set; }

        [IgnoreParameter]
        string IPDAPacket.FromId { get { return _fromId; } }

        /// <summary>
        /// Both constructors go through Init, which sets code, data size and id together and clears
        /// Count. The data size given here is what Serialize writes until a read replaces it.
        /// </summary>
        protected void Init(uint code, uint dataSize, string id)
        {
            _code = code;
            DataSize = dataSize;
            _id = id;
            Count = 0;
        }


        /// <summary>
        /// requestParamsCount becomes DataSize, the second header field.
        /// </summary>
        public HeaderPacket(uint code, uint requestParamsCount, string id)
        {
            Init(code, requestParamsCount, id);
        }

        public HeaderPacket()
        {
            // Code 0 equals FrameConnect, so an instance that has not yet read a frame carries the
            // connect code.
            Init(0, 0, "HeaderPacket");
        }
    }
}
