/*
 * Defines the fixed 24-byte header that starts each photodiode-array frame, plus a connect packet
 * that counts how many connect frames it has received. One Serialize method handles both
 * directions: each field is given a getter for writing and a setter for reading, so the order of
 * the calls fixes the byte layout. When writing, the sender and receiver ids are always the two
 * fixed constants, whatever is stored. When reading, the sender id is kept and the receiver id and
 * the trailing field are thrown away.
 */
using System;
using Rennodex.HPLC.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
	/// <summary>
	/// Every frame's header is decoded and encoded here, and subclasses extend Serialize to react
	/// to particular codes.
	/// </summary>
	internal class HeaderPacket : NotifyPropertyChanged, IPDAPacket, IPacket, IComposite, IBinarySerializable
	{
		private const string FromIdOut = "0x00";
		private const string ToIdOut = "0x20";

		/// <summary>
		/// If the wrapper uses 4-byte UInt32s, 5-byte strings and a 2-byte UInt16, the header spans
		/// 4+4+4+5+5+2 = 24 bytes.
		/// </summary>
		private const int FrameHeaderSize = 24;

		/// <summary>
		/// Matches the 824L returned by IPacket.MaxLength, so both must change together.
		/// </summary>
		public const int FrameSize = 824;

		/// <summary>
		/// These frame codes are compared against the Code read by Serialize; ConnectPacket, for
		/// example, tests for 0.
		/// </summary>
		protected const byte FrameConnect = 0;

		public const byte FrameIntensityDark = 1;

		public const byte FrameAbsorbanceDark = 2;

		public const byte FrameIntensityBlank = 3;

		public const byte FrameAbsorbanceBlank = 4;

		public const byte FrameIntensitySample = 5;

		public const byte FrameAbsorbanceSample = 6;

		protected const byte FrameShutterOn = 11;

		protected const byte FrameShutterOff = 12;

		protected const byte FrameFilterOn = 13;

		protected const byte FrameFilterOff = 14;

		protected const byte FrameDeuteriumLampOn = 15;

		protected const byte FrameDeuteriumLampOff = 16;

		protected const byte FrameTungstenLampOn = 17;

		protected const byte FrameTungstenLampOff = 18;

		protected const byte FrameSlit = 19;

		protected const byte FrameDeuteriumLampStatus = 24;

		protected const byte FrameTungstenLampStatus = 25;

		private const byte FrameCalibrationParameters = 30;

		protected const byte FrameSystemStatus = 38;

		protected const byte FrameWriteCalibrationParameters = 39;

		protected const byte FrameReadDataParameters = 40;

		protected const byte FrameWriteDataParameters = 41;

		private const byte FrameLampTime = 42;

		private const byte FrameLampStatus = 43;

		protected const byte FrameSetDeuteriumLampTimes = 44;

		protected const byte FrameDiagnostics = 46;

		protected const byte FrameSendDataCommand = 48;

		protected const byte FrameMwIntensitySample = 49;

		public const byte FrameMwAbsorbanceSample = 50;

		protected const byte FrameWriteSw1Parameters = 51;

		protected const byte FrameWriteSw2Parameters = 52;

		protected const byte FrameWriteDa1Parameters = 53;

		protected const byte FrameWriteDa2Parameters = 54;

		protected const byte FrameWriteRtParameters = 55;

		protected const byte FrameWriteFilterPara = 56;

		protected const byte FrameWriteMwParameters = 57;

		protected const byte FrameWriteStPara = 58;

		protected const byte FrameSetTungstenLampTimes = 61;

		protected const byte FrameRemoteInputWspec = 63;

		protected const byte FrameReadSw1Parameters = 66;

		protected const byte FrameReadSw2Parameters = 67;

		protected const byte FrameReadDa1Parameters = 68;

		protected const byte FrameReadDa2Parameters = 69;

		protected const byte FrameReadRtParameters = 70;

		protected const byte FrameReadFilterPara = 71;

		protected const byte FrameReadMwParameters = 72;

		protected const byte FrameReadStPara = 73;

		protected const byte FrameMarkOut = 79;

		protected const byte FrameFault = 80;

		protected const byte FrameReadMarkerPara = 81;

		protected const byte FrameWriteMarkerPara = 82;

		protected const byte FrameFaultStatus = 88;

		protected const byte FrameStatusInfo = 91;

		private string _id;

		string IComposite.Id
		{
			get
			{
				return this._id;
			}
		}

		private uint _code;

		uint IPacket.Code
		{
			get
			{
				return this._code;
			}
		}

		/// <summary>
		/// Set only when a header is read; writing always sends FromIdOut instead.
		/// </summary>
		private string _fromId;

		public uint DataSize
		{
			get;
			private set;
		}

		/// <summary>
		/// Init sets this to zero, and ConnectPacket increments it on each connect frame it reads.
		/// </summary>
		public uint Count
		{
			get;
			internal set;
		}

		public uint DataStart
		{
			get;
			private set;
		}

		long IPacket.MaxLength
		{
			get
			{
				return 824L;
			}
		}

		public event Action<IPacket> Updated;

		/// <summary>
		/// Read or write is decided by the wrapper. The six calls must stay in this order because
		/// they define the wire layout.
		/// </summary>
		public virtual void Serialize(Wrapper wrapper)
		{
			wrapper.AsUInt32<uint>(delegate
			{
				return this._code;
			}, delegate(uint v)
			{
				this._code = v;
				return;
			});
			wrapper.AsUInt32<uint>(() => this.DataSize, delegate(uint v)
			{
				this.DataSize = v;
			});
			// Always written as 0; a value read in lands in DataStart but is never sent back out.
			wrapper.AsUInt32<uint>(() => 0u, delegate(uint v)
			{
				this.DataStart = v;
			});
			wrapper.AsString(5, () => FromIdOut, delegate(string v)
			{
				this._fromId = v;
				return;
			});
			// The receiver id is written from ToIdOut, and a value read in is discarded.
			wrapper.AsString(5, () => ToIdOut, delegate(string v)
			{
				return;
			});
			wrapper.AsUInt16<uint>(() => 0u, delegate(uint v)
			{
				return;
			});
		}

		string IPDAPacket.FromId
		{
			get
			{
				return this._fromId;
			}
		}

		/// <summary>
		/// Both constructors go through this method, so every instance starts with Count at zero.
		/// </summary>
		protected void Init(uint code, uint dataSize, string id)
		{
			_code = code;
			DataSize = dataSize;
			_id = id;
			Count = 0u;
		}

		public HeaderPacket(uint code, uint dataSize, string id)
		{
			Init(code, dataSize, id);
		}

		public HeaderPacket()
		{
			Init(0u, 0u, "HeaderPacket");
		}
	}

	internal class ConnectPacket : HeaderPacket
	{
		public ConnectPacket() : base(0u, 0u, "ConnectPacket")
		{
		}

		/// <summary>
		/// Base fields go first so that Code already holds the decoded value when it is tested
		/// below.
		/// </summary>
		public override void Serialize(Wrapper wrapper)
		{
			base.Serialize(wrapper);
			// Writing a packet must not change the count, so only a ReaderWrapper gets past this
			// point.
			if (!(wrapper is ReaderWrapper))
			{
				return;
			}
			// A frame whose code is 0 (FrameConnect) adds one, so three connect frames read give a
			// Count of 3.
			if (((IPacket)this).Code == 0u)
			{
				Count += 1u;
			}
		}
	}
}
