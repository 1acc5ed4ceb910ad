/*
 * Represents a numbered start channel whose run state comes from shared method, state and
 * after-blowing packets. Only channels 1 and 2 are wired: for higher numbers the constructor
 * returns before subscribing or mapping, and Filter hides every property from FlatParams. Analysis
 * time maps to the per-channel field of the method packet. Stage, stage time and the
 * sequence-started flag come from the state packet. After-blowing time is mapped for channel 1
 * only. Updates arrive through PacketUpdated, where GetStage and GetStageTime reshape the raw
 * values. TransferMode pushes analysis and after-blowing times back into the shared packets.
 */
using System.Reflection;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Rennodex.Panel.PM2.Model
{
	class StartChannel : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>
	{
		private readonly MethodPacket _methodPacket;
		private readonly StatePacket _statePacket;
		private readonly AfterBlowingPacket _afterBlowingPacket;
		private const string Id = "H";

		private readonly Stopwatch _stopWatch = new();
		private double _analysisTime;
		private double _afterBlowingTime;
		private double _stageTime;
		private InstrumentStage _stage;
		private bool _isInAnalysis;
		private bool _isSequenceStarted;

		private readonly PropertyMapper _mapper = new PropertyMapper();

		/// <summary>
		/// The same name string is passed to SetProperty and compared in Filter, so the change
		/// notification and the filter agree on the property name.
		/// </summary>
		public string AfterBlowingTimePropertyName = nameof(AfterBlowingTime);

		public StartChannel(int number, IInstrument instrument,
			MethodPacket methodPacket,
			StatePacket statePacket,
			AfterBlowingPacket afterBlowingPacket)
		{
			_methodPacket = methodPacket;
			_statePacket = statePacket;
			_afterBlowingPacket = afterBlowingPacket;

			Number = number;
			// FlatParams is built before the early return, so every channel gets one, even
			// channels that Filter reduces to nothing.
			FlatParams = new FlatParams<byte>(this, instrument, Filter);

			if (number > 2) return;
			{
				_methodPacket.Updated += PacketUpdated;
				_mapper[_methodPacket]
					.AddMap(d => AnalysisTime = d, () => AnalysisTime,
						MethodAnlTimeSetter, MethodAnlTimeGetter);


				_statePacket.Updated += PacketUpdated;
				_afterBlowingPacket.Updated += PacketUpdated;

				// Packet values pass through GetStage and GetStageTime before reaching the
				// properties. The sequence-started map has an empty packet setter, so ToMember
				// never writes it back, and its getter reads flag 1 or flag 2 according to the
				// channel number.
				_mapper[_statePacket]
					.AddMap(d => Stage = GetStage(d), () => Stage, d => _statePacket.Stage = d, () => _statePacket.Stage)
					.AddMap(d => StageTime = GetStageTime(d), () => StageTime, d => _statePacket.StageTime = d,
						() => _statePacket.StageTime)
					.AddMap(b => IsSequenceStarted = b, () => IsSequenceStarted,
						b =>
						{
						}, () => (number == 1 ? _statePacket.IsSequenceStarted1 : _statePacket.IsSequenceStarted2));

				// Channel 2 subscribes to the after-blowing packet but gets no map for it, which
				// matches Filter hiding AfterBlowingTime for channel 2.
				if (number != 1) return;

				_mapper[_afterBlowingPacket]
					.AddMap(d => AfterBlowingTime = d, () => AfterBlowingTime,
						d => _afterBlowingPacket.BlowingTime = d, () => _afterBlowingPacket.BlowingTime);

			}
		}

		private bool Filter(PropertyInfo info)
		{
			if (Number > 2) return false;
			if (Number > 1 && info.Name == AfterBlowingTimePropertyName)
				return false;
			return true;
		}

		private double MethodAnlTimeGetter()
		{
			// Any number other than 1 reads the channel 2 field. Only 1 and 2 reach this map.
			return Number == 1 ? _methodPacket.Channel1AnalysisTime : _methodPacket.Channel2AnalysisTime;
		}

		private void MethodAnlTimeSetter(double val)
		{
			if (Number == 1)
				_methodPacket.Channel1AnalysisTime = val;
			else
				_methodPacket.Channel2AnalysisTime = val;
		}

		private void PacketUpdated(object? sender, EventArgs e)
		{
			_mapper[sender].ToOwner();
		}
		
		public IEnumerable<IPacket<byte>> Packets => null;

		public FlatParams<byte> FlatParams { get; private set; }
		
		string INamedDevice<byte>.Id => Id;


		
		[MeasuredParameter]
		public int Number { get; private set; }
		
		public void Dispose()
		{
			_methodPacket.Updated -= PacketUpdated;
			_afterBlowingPacket.Updated -= PacketUpdated;
			_statePacket.Updated -= PacketUpdated;
		}

		public IEnumerable<IPacket<byte>> TransferMode()
		{
			_mapper[_methodPacket].ToMember();
			_mapper[_afterBlowingPacket].ToMember();
			// Values are written into the shared method and after-blowing packets, but no packet
			// is returned from here.
			return Array.Empty<IPacket<byte>>();
		}
		
		[AssignedParameter]
		public double AnalysisTime
		{
			get => _analysisTime;
			set => SetProperty(ref _analysisTime, value);
		}

		[AssignedParameter]
		public double AfterBlowingTime
		{
			get => _afterBlowingTime;
			set => SetProperty(ref _afterBlowingTime, value, AfterBlowingTimePropertyName);
		}

		[MeasuredParameter(Alias = "CST")]
		public double StageTime
		{
			get => _stageTime;
			set => SetProperty(ref _stageTime, value);
		}


		[MeasuredParameter]
		public InstrumentStage Stage
		{
			get => _stage;
			set => SetProperty(ref _stage, value);
		}

		[MeasuredParameter]
		public bool IsInAnalysis
		{
			get => _isInAnalysis;
			set
			{
				// Setting true restarts the stopwatch from zero, even when the value was already
				// true. Setting false stops it and zeroes it, so AnalysisRunningTime is 0 outside
				// analysis.
				if (value)
					_stopWatch.Restart();
				else
					_stopWatch.Reset();
				SetProperty(ref _isInAnalysis, value);
			}
		}

		[MeasuredParameter]
		public bool IsSequenceStarted
		{
			get => _isSequenceStarted;
			set => SetProperty(ref _isSequenceStarted, value);
		}

		/// <summary>
		/// Error passes through unchanged. While in analysis, Ended is kept and every other raw
		/// stage becomes InAnalysis. Channel 2 shows Preparation once its sequence has started but
		/// analysis has not, and also when raw InAnalysis arrives outside analysis. For example,
		/// channel 2 with IsInAnalysis false and raw InAnalysis gives Preparation, while channel 1
		/// in the same case keeps InAnalysis.
		/// </summary>
		private InstrumentStage GetStage(InstrumentStage stage)
		{
			var number = Number;
			if (stage == InstrumentStage.Error) return stage;

			if (IsSequenceStarted && !IsInAnalysis && number == 2) return InstrumentStage.Preparation;
			
			if(IsInAnalysis)
				return stage == InstrumentStage.Ended ? InstrumentStage.Ended : InstrumentStage.InAnalysis;
			return stage == InstrumentStage.InAnalysis && number == 2 ? InstrumentStage.Preparation : stage;
		}

		/// <summary>
		/// Outside analysis the packet's time passes through. Inside analysis it is replaced by
		/// local stopwatch minutes, so 90 seconds after IsInAnalysis became true this gives 1.5.
		/// </summary>
		private double GetStageTime(double time)
		{
			if (!IsInAnalysis) return time;

			return AnalysisRunningTime;
		}

		public double AnalysisRunningTime => _stopWatch.Elapsed.TotalMinutes;
	}
}
