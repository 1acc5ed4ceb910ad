/*
 * Drives the analysis stages of start channels, which are devices with id "H", by writing their
 * Stage and CST parameters. Start, Stop and RunMethod events from EventBus move a channel between
 * stages and restart its scaled stopwatch. A 300 ms timer publishes each channel's elapsed minutes
 * and raises Stop once the assigned analysis time has passed during InProgress. Channel 1 also
 * follows an external fault check: a fault holds it in Wait, and a per-channel one-shot timer
 * later returns it to Ready.
 */
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using ScaledStopwatch = Rennodex.GCEmulator.VirtualChromatograph.Helpers.ScaledStopwatch;
using RennodexEvent = Rennodex.GCEmulator.VirtualChromatograph.Helpers.EventBundle;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
	/// <summary>
	/// Запуск анализа и его таймаут по каждому каналу детектора (старт-каналу).
	/// Общий таймер раз в 300 мс: проверка готовности, запись времени стадии
	/// на панель, остановка анализа по истечении его времени.
	/// </summary>
	internal class StartChannelEngine : IDisposable
	{
		/// <summary>
		/// Slot n-1 holds channel n, and gaps stay null, so channel numbers map straight to
		/// indices.
		/// </summary>
		private readonly List<StartChannelBundle> _startChannels = new List<StartChannelBundle>();
		private readonly Chromatograph _chromatograph;
		private readonly Func<bool> _isAnyWrongGetter;
		private readonly Action _onRunMethod;
		private readonly Timer _updateTimer;
		/// <summary>
		/// The fault state last applied to channel 1. It is volatile because timer callbacks and
		/// event handlers both read and write it.
		/// </summary>
		private volatile bool _isWrong;

		public StartChannelEngine(Chromatograph chromatograph, Func<bool> isAnyWrongGetter, Action onRunMethod)
		{
			_chromatograph = chromatograph;
			_isAnyWrongGetter = isAnyWrongGetter;
			_onRunMethod = onRunMethod;

			EventBus.OnEvent += OnEvent;

			AddStartChannels(chromatograph.Devices.ToArray());
			_chromatograph.Devices.CollectionChanged += DevicesCollectionChanged;

			_updateTimer = new Timer(Update);
			// The first tick runs at once, then one follows every 300 ms.
			_updateTimer.Change(0, 300);
		}

		private void Update(object state)
		{
			try
			{
				// Смена готовности/неготовности всех каналов зависит от таймаута проверки —
				// поэтому проверяем отдельно и чаще, чем переписываем время и результат.
				UpdateWrong();

				// Iterates a copy, so slots replaced by DevicesCollectionChanged do not break the
				// loop.
				foreach (var bundle in _startChannels.ToArray())
				{
					// Skips the padding slots of absent channels.
					if (bundle == null) { continue; }

					SetStageTime(bundle.Device, bundle.Stopwatch.Elapsed.TotalMinutes);
					EventBus.RaiseEvent(new EventBundle { Name = string.Format("StageTime{0}", bundle.Device.Id.Number), Value = bundle.Stopwatch.Elapsed.TotalMinutes });

					// Example: with AnalysisTime 10, 10.1 elapsed minutes and stage InProgress,
					// Stop is raised. When it reaches StopAnalysis, the stage becomes Ready and
					// the stopwatch restarts, so Stop is not raised again.
					if (GetAnalysisTime(bundle.Device) <= bundle.Stopwatch.Elapsed.TotalMinutes
						&& GetStage(bundle.Device) == InstrumentStage.InProgress)
					{
						EventBus.RaiseEvent(new EventBundle { Name = "Stop", Value = bundle.Device.Id.Number });
					}
				}
			}
			catch (Exception e)
			{
				EngineGuard.Report(this, e, "{0C6E2B7A-51D4-4F3B-8E19-7A2D4C5B9F10}");
			}
		}

		/// <summary>
		/// Переводит первый канал в неготовность и обратно по общему признаку
		/// "что-то не так"; во время анализа состояние не меняется.
		/// </summary>
		private void UpdateWrong()
		{
			// Only slot 0, which is channel 1, follows the fault check. If channel 1 is absent,
			// nothing changes.
			var anyChannel = _startChannels.Count > 0 ? _startChannels[0] : null;
			if (anyChannel == null) { return; }

			var isWrong = _isAnyWrongGetter();
			// Only a change of the fault flag acts. An unchanged flag leaves the stage and the
			// timer alone.
			if (isWrong == _isWrong) { return; }

			var stage = GetStage(anyChannel.Device);
			// During InProgress the flag is not stored, so the change is applied on a later tick
			// after the analysis ends.
			if (stage == InstrumentStage.InProgress) { return; }

			_isWrong = isWrong;
			// Clearing the fault schedules Ready only when the channel sits in Wait. The one-shot
			// timer fires after EquilibrTime, converted through EmulatorClock, or after 5 s when
			// that parameter is absent.
			if (isWrong)
			{
				// Cancelling the ready timer keeps a pending RunMethod or recovery from overriding
				// Wait.
				anyChannel.RunMethodTimer.Change(-1, -1);
				SetStage(anyChannel.Device, InstrumentStage.Wait);
			}
			else if (stage == InstrumentStage.Wait)
			{
				// Выхода из неготовности ждём учитывая время стабилизации
				// "Время стабилизации температур" (прибор), заданное в методе.
				anyChannel.RunMethodTimer.Change(EmulatorClock.ToReal(GetStabilizationTime(anyChannel.Device) ?? DefaultReadyDelay), InfiniteTime);
			}
		}

		private void AddStartChannels(Device[] devices)
		{
			foreach (var device in devices)
			{
				// Only devices with id "H" are start channels.
				if (device.Id.Id != "H") { continue; }

				// Pads with null so that a channel can arrive before lower ones. For example,
				// adding channel 3 to an empty list gives [null, null, bundle].
				while (_startChannels.Count < device.Id.Number)
				{
					_startChannels.Add(null);
				}

				// The ready timer is created stopped. Only Change calls arm it, and it fires once,
				// setting Ready.
				var bundle = new StartChannelBundle
				{
					Device = device,
					Stopwatch = new ScaledStopwatch(),
					RunMethodTimer = new Timer(_ => SetStageGuarded(device, InstrumentStage.Ready)),
				};

				bundle.Stopwatch.Start();
				_startChannels[device.Id.Number - 1] = bundle;

				if (device.Id.Number == 1)
				{
					// A new channel 1 starts with no fault applied, so the next tick re-reads the
					// fault check for it.
					_isWrong = false;
				}
			}
		}

		private void RemoveStartChannels(Device[] devices)
		{
			foreach (var device in devices)
			{
				if (device.Id.Id != "H") { continue; }

				var index = device.Id.Number - 1;
				// Unknown or already removed channels are skipped. The slot is nulled, not
				// removed, which keeps the other indices stable.
				if (index < 0 || index >= _startChannels.Count || _startChannels[index] == null) { continue; }

				_startChannels[index].RunMethodTimer.Dispose();
				_startChannels[index] = null;
			}
		}

		private StartChannelBundle GetChannel(int channel)
		{
			// Channel numbers are 1-based. Out-of-range numbers and empty slots give null, which
			// each caller handles.
			return channel < 1 || channel > _startChannels.Count
				? null
				: _startChannels[channel - 1];
		}

		/// <summary>
		/// Смена стадии прибора по таймеру — таймер готовности может опоздать до момента
		/// отключения прибора; своя ошибка таймерной смены стадии не должна уронить само
		/// приложение через непойманное исключение фоновой задачи.
		/// </summary>
		private void SetStageGuarded(Device device, InstrumentStage stage)
		{
			EngineGuard.Run(this, "{5E0B9D13-2C7F-46A8-B1E4-93D6F0A7C258}", () => SetStage(device, stage));
		}

		private void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Removals run before additions, so a replaced device's slot ends up holding the new
			// bundle.
			if (e.OldItems != null)
			{
				var oldDevices = e.OldItems.OfType<Device>();
				RemoveStartChannels(oldDevices.ToArray());
			}

			if (e.NewItems != null)
			{
				var newDevices = e.NewItems.OfType<Device>();
				AddStartChannels(newDevices.ToArray());
			}
		}

		private void OnEvent(RennodexEvent bundle)
		{
			switch (bundle.Name)
			{
				case "Start":
					StartAnalysis((int)bundle.Value);
					break;
				case "Stop":
					StopAnalysis((int)bundle.Value);
					break;
				case "RunMethod":
					RunMethod((int)bundle.Value);
					break;
			}
		}

		private void SetStage(Device device, InstrumentStage stage)
		{
			// Devices without a Stage parameter are ignored here, and GetStage reports them as
			// Standby.
			var stageParam = device.GetParam(@"Stage");
			if (stageParam == null) { return; }
			stageParam.Measured = (int)stage;
		}

		private void SetStageTime(Device device, double time)
		{
			var cstParam = device.GetParam(@"CST");
			if (cstParam == null) { return; }
			cstParam.Measured = time;
		}

		private InstrumentStage GetStage(Device device)
		{
			var stageParam = device.GetParam(@"Stage");
			return stageParam == null ? InstrumentStage.Standby : ToStage(stageParam.Measured);
		}

		private static InstrumentStage ToStage(object value)
		{
			if (value is InstrumentStage) { return (InstrumentStage)value; }

			var list = value as System.Collections.IList;
			// A list is read through its first element. Null, an empty list or an unconvertible
			// value all map to Standby.
			if (list != null) { value = list.Count > 0 ? list[0] : null; }
			if (value == null) { return InstrumentStage.Standby; }

			try
			{
				return (InstrumentStage)Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return InstrumentStage.Standby;
			}
		}

		private double GetAnalysisTime(Device device)
		{
			var analysisTimeParam = device.GetParam(@"AnalysisTime");
			// Without an AnalysisTime parameter, the analysis lasts one minute.
			if (analysisTimeParam == null) { return 1; }

			return analysisTimeParam.GetValue<double>(p => p.Assigned);
		}

		/// <summary>
		/// Время стабилизации температур — задаётся в методе начала анализа, в минутах.
		/// Не задано — null; ноль или меньше — нулевое время.
		/// </summary>
		private static TimeSpan? GetStabilizationTime(Device device)
		{
			var equilibrParam = device.GetParam(@"EquilibrTime");
			if (equilibrParam == null) { return null; }

			var minutes = equilibrParam.GetValue<double>(p => p.Assigned);
			// Example: 2.5 gives 2 min 30 s, while 0 or -1 gives a zero delay, unlike a missing
			// parameter, which gives null.
			return minutes > 0 ? TimeSpan.FromMinutes(minutes) : TimeSpan.Zero;
		}

		private void StartAnalysis(int channel)
		{
			var bundle = GetChannel(channel);
			if (bundle == null) { return; }

			// A pending ready switch is cancelled so it cannot end the analysis early.
			bundle.RunMethodTimer.Change(-1, -1);
			// Starting from Error only clears it to Ready instead of beginning an analysis.
			if (GetStage(bundle.Device) == InstrumentStage.Error)
			{
				SetStage(bundle.Device, InstrumentStage.Ready);
			}
			else
			{
				SetStage(bundle.Device, InstrumentStage.InProgress);
			}
			ResetTime(channel);
		}

		private void StopAnalysis(int channel)
		{
			var bundle = GetChannel(channel);
			if (bundle == null) { return; }

			SetStage(bundle.Device, InstrumentStage.Ready);
			// Only channel 1 follows the fault check, so only its flag is cleared.
			if (channel == 1)
			{
				_isWrong = false;
			}
			ResetTime(channel);
		}

		private void RunMethod(int channel)
		{
			var bundle = GetChannel(channel);
			if (bundle == null) { return; }

			SetStage(bundle.Device, InstrumentStage.Wait);
			var runMethodParam = bundle.Device.Params[bundle.Device.Id.Id, bundle.Device.Id.Number, "RunMethod"];
			if (runMethodParam != null)
			{
				runMethodParam.Measured = new Random().Next();
				runMethodParam.Tag = true;
				runMethodParam.Tag = false;
			}
			// Example: channel 2 with EquilibrTime 1 waits 4 s + 60 s = 64 s of emulator time
			// before Ready. Without EquilibrTime, the wait is channel + 2 seconds.
			bundle.RunMethodTimer.Change(EmulatorClock.ToReal(TimeSpan.FromSeconds(channel + 2) + (GetStabilizationTime(bundle.Device) ?? TimeSpan.Zero)), InfiniteTime);
			_onRunMethod?.Invoke();
			// Clearing the flag lets the next tick re-apply a fault that still holds to channel 1,
			// putting it back in Wait and cancelling its timer.
			_isWrong = false;
			ResetTime(channel);
		}

		private void ResetTime(int channel)
		{
			var bundle = GetChannel(channel);
			bundle?.Stopwatch.Restart();
		}

		public void Dispose()
		{
			// Unsubscribes from both sources before stopping the update timer.
			EventBus.OnEvent -= OnEvent;
			_chromatograph.Devices.CollectionChanged -= DevicesCollectionChanged;
			_updateTimer.Dispose();
		}

		private class StartChannelBundle
		{
			public Device Device { get; set; } = null!;
			public ScaledStopwatch Stopwatch { get; set; } = null!;
			public Timer RunMethodTimer { get; set; } = null!;
		}

		/// <summary>
		/// The recovery delay used when no EquilibrTime parameter exists.
		/// </summary>
		private static readonly TimeSpan DefaultReadyDelay = TimeSpan.FromSeconds(5);
		/// <summary>
		/// A -1 ms period makes each RunMethodTimer fire once instead of repeating.
		/// </summary>
		private static readonly TimeSpan InfiniteTime = TimeSpan.FromMilliseconds(-1);
	}
}
