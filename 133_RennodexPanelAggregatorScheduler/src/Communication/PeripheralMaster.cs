/*
 * Acts as the master for one peripheral device. It forwards start, stop and status queries to the
 * aggregator engine given to Initialize, hands out the storage and scheduler supplied by the
 * factory, gets the device number through a delegate, and adds or removes parameters through a
 * host instrument found in the aggregator. Until Initialize receives a non-null aggregator, most
 * queries return defaults, but GetStage, GetStageTime and GetAnalysisTime dereference the
 * aggregator directly. StartAnalysis waits for the aggregator to report the channel as started,
 * and Stop ends that wait early.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
	/// <summary>
	/// Ведущий периферийного устройства
	/// </summary>
	internal class PeripheralMaster : IPeripheralMaster, IPeripheralMasterParamsSupport
	{
		private readonly IPeripheralStorage _storage;
		private readonly IPeripheralSchedulerControl _scheduler;
		private readonly Func<IPeripheralDevice, int> _deviceNumergetter;
		private AggregatorEngine _aggregator;
		private bool _stopPending;
		private IInstrument _hostInstrument;
		/// <summary>
		/// Measured in seconds, because it is compared with Elapsed.TotalSeconds.
		/// </summary>
		private const int StartTimeout = 10;

		public PeripheralMaster(IPeripheralStorage storage, IPeripheralSchedulerControl scheduler,
			Func<IPeripheralDevice, int> deviceNumergetter)
		{
			_storage = storage;
			_scheduler = scheduler;
			_deviceNumergetter = deviceNumergetter;
		}

		public void Initialize(AggregatorEngine aggregator)
		{
			// A null aggregator leaves the earlier aggregator and host instrument in place.
			if (aggregator == null)
			{
				return;
			}
			_aggregator = aggregator;
			// If no instrument is a ParamsHostInstrument.Instrument, the default element's Value
			// is null, so AddParam then returns null and RemoveParam does nothing.
			_hostInstrument = aggregator.Instruments.FirstOrDefault(i => i.Value is ParamsHostInstrument.Instrument).Value;
		}

		/// <summary>
		/// Запустить анализ.
		/// </summary>
		/// <param name="startChannel">Канал старта.</param>
		/// <param name="device">Устройство.</param>
		public bool StartAnalysis(int startChannel, IPeripheralDevice device)
		{
			// Instrument channels start the instrument directly and report success without
			// waiting.
			var channel = device.Communication.Channel as InstrumentPeripheralChannel;
			if (channel != null)
			{
				channel.Instrument.Start(startChannel);
				return true;
			}
			if (_aggregator == null)
			{
				EventsLogger.Debug(this, "_aggregator is null");
				return false;
			}

			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var sequenceStarted = false;

			// Only events for the requested channel number set the flag.
			Action<StartChannel> onSeqStarted = sch =>
			{
				if (sch.Number == startChannel)
				{
					sequenceStarted = true;
				}
			};
			try
			{
				// Handlers are attached before Start so an event raised during Start is not
				// missed. The finally block detaches them on every exit path.
				_aggregator.Started += onSeqStarted;
				_aggregator.SequenceStarted += onSeqStarted;
				_aggregator.Start(startChannel);
				// The wait gives up once Stop has been called or more than StartTimeout (10)
				// seconds have passed since the stopwatch started.
				return WaitHelper.Wait(() => sequenceStarted, 100,
					() => _stopPending || stopwatch.Elapsed.TotalSeconds > StartTimeout);
			}
			finally
			{
				_aggregator.Started -= onSeqStarted;
				_aggregator.SequenceStarted -= onSeqStarted;
			}
		}

		public void Start()
		{
			// Clears the flag that aborts a pending StartAnalysis wait.
			_stopPending = false;
		}

		public void Stop()
		{
			_stopPending = true;
		}

		public void StopAnalysis(int startChannel)
		{
			if (_aggregator != null)
			{
				_aggregator.Stop(startChannel);
			}
		}

		public int GetInletsCount()
		{
			// Falls back to one inlet when there is no aggregator or it lacks IPeripheralSupport.
			return (_aggregator as IPeripheralSupport)?.InletsCount ?? 1;
		}

		public bool GetIsGcConnected()
		{
			// Returns true when the aggregator is null or does not implement IMsdSupport.
			var msdSupport = _aggregator as IMsdSupport;
			return msdSupport == null || msdSupport.IsGCConnected;
		}

		public int GetStartChannelsCount()
		{
			if (_aggregator != null)
			{
				return _aggregator.StartChannels.Count();
			}
			return 0;
		}

		public int GetStage(int startChannel)
		{
			// The start channel is 1-based, so channel 1 reads StartChannels[0]. A null entry
			// gives stage 0.
			var startChannelInfo = _aggregator.StartChannels[startChannel - 1];
			return startChannelInfo != null ? (int) startChannelInfo.Stage : 0;
		}

		public double GetStageTime(int startChannel)
		{
			var startChannelInfo = _aggregator.StartChannels[startChannel - 1];
			// The stage time is returned in minutes, and 0 when the channel entry is null.
			return startChannelInfo == null ? 0 : startChannelInfo.Time.TotalMinutes;
		}

		public double GetAnalysisTime(int startChannel)
		{
			var startChannelInfo = _aggregator.StartChannels[startChannel - 1];
			return startChannelInfo?.AnalysisTime ?? 0;
		}

		/// <summary>
		/// Хранилище параметров аддонов
		/// </summary>
		public IPeripheralStorage Storage => _storage;

		/// <summary>
		/// Задание на выполнение в другом потоке
		/// </summary>
		public IPeripheralSchedulerControl Scheduler => _scheduler;

		public void SetSuperReady(int startChannel, int val)
		{
			// Does nothing when the aggregator does not implement ISuperReadySupport.
			var superReadySupport = _aggregator as ISuperReadySupport;
			if (superReadySupport == null)
			{
				return;
			}
			superReadySupport.SetSuperReady(startChannel, val);
		}

		public int GetDeviceNumber(IPeripheralDevice device)
		{
			return _deviceNumergetter(device);
		}

		public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory)
			where T : Param
		{
			// Reading the field once keeps the null check and the call on the same instance.
			var hostInstrument = _hostInstrument;
			return hostInstrument?.AddParam(deviceId, number, paramId, factory);
		}

		public void RemoveParam(Param param)
		{
			_hostInstrument?.RemoveParam(param);
		}
	}
}
