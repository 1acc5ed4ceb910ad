/*
 * State packet with id 0x04 reported by the detector, together with the enums for its state and
 * error code. Serialize maps state and error as bytes, analysis time as an unsigned 16-bit value,
 * the signal as a signed 16-bit ADC count and temperature as a scaled unsigned 16-bit value.
 * Device converts Signal through SignalCalculator and checks State for readiness.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	/// <summary>
	/// Numeric values follow declaration order from 0, so Analysis is 0 and is the state before any
	/// is set.
	/// </summary>
	internal enum InstrumentState
	{
		Analysis,
		Ready,
		Preparing,
		Error,
	}

	internal enum ErrorCode
	{
		None,
		InitializationError,
		HighTemperature,
		SignalTooHigh,
	}

	class StatePacket : NotifyPropertyChanged, IPacket
	{
		private byte _id = 0x04;

		private InstrumentState _state;
		private ErrorCode _errorCode;
		private int _analysisTime;
		private short _signal;
		private float _temperature;

		#region IPacket Members

		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => State, state => State = state);
			wrapper.AsByte(() => ErrorCode, code => ErrorCode = code);
			// AnalysisTime is an int, but only 0 to 65535 fit this 16-bit field.
			wrapper.AsUInt16(() => AnalysisTime, anlTime => AnalysisTime = anlTime);
			wrapper.AsInt16(() => Signal, signal => Signal = signal);
			// Temperature travels in tenths: the getter multiplies by 10 before writing and the
			// setter divides the received value by 10.
			wrapper.AsUInt16(() => Temperature * 10, temperature => Temperature = temperature / 10);
		}
		#endregion

		#region IPacket properties
		[IgnoreParameter]
		public byte Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public InstrumentState State
		{
			get { return _state; }
			set
			{
				_state = value;
				RaisePropertyChanged("State");
			}
		}

		public ErrorCode ErrorCode
		{
			get { return _errorCode; }
			set { SetProperty(ref _errorCode, value, "ErrorCode"); }
		}

		public int AnalysisTime
		{
			get { return _analysisTime; }
			set { SetProperty(ref _analysisTime, value, "AnalysisTime"); }
		}

		public short Signal
		{
			get { return _signal; }
			set
			{
				_signal = value;
				RaisePropertyChanged("Signal");
			}
		}

		public float Temperature
		{
			get { return _temperature; }
			set
			{
				_temperature = value;
				RaisePropertyChanged("Temperature");
			}
		}
		#endregion
	}
}
