/*
 * Decodes the pump status packet, code 0x90104, into bindable properties: state, error code, step,
 * elapsed time, flow, pressure, four solvent values and an external ready input. Serialize walks a
 * fixed layout with Seek, moving each field in or out through getter/setter lambdas. It raises
 * Updated only after a read, once every field holds the new value. Listeners of Updated thus see
 * one full snapshot, while PropertyChanged fires field by field as each is set during the read.
 */
using System;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public class StatePacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// Layout: the State byte is at 0, ErrorCode at 4 and EvenStep at 8. Seven floats
			// follow every 4 bytes from 12 to 36, and the ReadyExtIn byte is at 40. Bytes 1 to 3
			// are skipped.
			wrapper
				.Seek(0)
				.AsByte(() => State, v => State = v);
			wrapper
				.Seek(4)
				.AsUInt32(() => ErrorCode, v => ErrorCode = v);
			wrapper.Seek(8)
				.AsUInt32(() => EvenStep, v => EvenStep = v);
			wrapper.Seek(12)
				.AsSingle(() => ElapseTime, v => ElapseTime = v);
			wrapper.Seek(16)
				.AsSingle(() => Flow, v => Flow = v);
			wrapper.Seek(20)
				.AsSingle(() => Pressure, v => Pressure = v);
			wrapper.Seek(24)
				.AsSingle(() => SlvntA, v => SlvntA = v);
			wrapper.Seek(28)
				.AsSingle(() => SlvntB, v => SlvntB = v);
			wrapper.Seek(32)
				.AsSingle(() => SlvntC, v => SlvntC = v);
			wrapper.Seek(36)
				.AsSingle(() => SlvntD, v => SlvntD = v);
			wrapper.Seek(40)
				.AsByte(() => ReadyExtIn, v => ReadyExtIn = v);

			// Raised last, so handlers never see a packet with only some fields replaced.
			if (wrapper is ReaderWrapper)
			{
				RaiseUpdated();
			}
		}

		public event Action<IPacket> Updated;

		private void RaiseUpdated()
		{
			Updated?.Invoke(this);
		}

		private readonly String _id;
		/// <summary>
		/// Measured once from a default instance on first access, and shared by all instances.
		/// </summary>
		private static readonly Lazy<Int64> MaxLength = new Lazy<Int64>(() => new StatePacket().Length());
		private State _state;
		private ErrorCode _errorCode;
		private UInt32 _evenStep;
		private Single _elapseTime;
		private Single _flow;
		private Single _pressure;
		private Single _slvntA;
		private Single _slvntB;
		private Single _slvntC;
		private Single _slvntD;
		private Boolean _readyExtIn;

		UInt32 IPacket.Code => 0x90104;
		Int64 IPacket.MaxLength => MaxLength.Value;
		String IComposite.Id => _id;

		[MeasuredParameter]
		public State State
		{
			get => _state;
			set => SetProperty(ref _state, value);
		}

		[MeasuredParameter]
		public ErrorCode ErrorCode
		{
			get => _errorCode;
			set => SetProperty(ref _errorCode, value);
		}

		[MeasuredParameter]
		public UInt32 EvenStep
		{
			get => _evenStep;
			set => SetProperty(ref _evenStep, value);
		}

		[MeasuredParameter]
		public Single ElapseTime
		{
			get => _elapseTime;
			set => SetProperty(ref _elapseTime, value);
		}

		[MeasuredParameter]
		public Single Flow
		{
			get => _flow;
			// This setter and the float setters after it raise PropertyChanged on every
			// assignment, even when the value is unchanged, instead of going through SetProperty.
			set
			{
				_flow = value;
				RaisePropertyChanged(nameof(Flow));
			}
		}

		[MeasuredParameter]
		public Single Pressure
		{
			get => _pressure;
			set
			{
				_pressure = value;
				RaisePropertyChanged(nameof(Pressure));
			}
		}

		[MeasuredParameter]
		public Single SlvntA
		{
			get => _slvntA;
			set
			{
				_slvntA = value;
				RaisePropertyChanged(nameof(SlvntA));
			}
		}

		[MeasuredParameter]
		public Single SlvntB
		{
			get => _slvntB;
			set
			{
				_slvntB = value;
				RaisePropertyChanged(nameof(SlvntB));
			}
		}

		[MeasuredParameter]
		public Single SlvntC
		{
			get => _slvntC;
			set
			{
				_slvntC = value;
				RaisePropertyChanged(nameof(SlvntC));
			}
		}

		[MeasuredParameter]
		public Single SlvntD
		{
			get => _slvntD;
			set
			{
				_slvntD = value;
				RaisePropertyChanged(nameof(SlvntD));
			}
		}

		[MeasuredParameter]
		public Boolean ReadyExtIn
		{
			get => _readyExtIn;
			set => SetProperty(ref _readyExtIn, value);
		}

		/// <summary>
		/// The id defaults to "StatePacket" and is what IComposite.Id reports.
		/// </summary>
		public StatePacket(String id = "StatePacket")
		{
			_id = id;
		}
	}
}
