/*
 * Assembles scans from the device's data frames and publishes them. Add appends each frame's ADC
 * samples to one reused buffer and checks that frames arrive in analysis order. On a scan's last
 * frame it trims the buffer to the method's sample count. Add2 then passes the scan either
 * straight to CalcAndNotify or through the spike filter, which may hold it back. CalcAndNotify
 * turns samples into intensities, smooths them, applies tune coefficients and notifies observers
 * and the ScanBuilded event. Reset must run before an analysis, and a null frame ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;

namespace Rennodex.Msd.Communication.Scanning
{
	internal class ScanBuilder : Observable<ScanBuilded>
	{
		private readonly Spike3DFilter _spike3DFilter = new Spike3DFilter();
		private readonly BlackmanHarrisFilter _smoothFilter = new BlackmanHarrisFilter();
		/// <summary>
		/// One mass-to-coefficient function per method scan, built in Reset with SteppedChange from
		/// the scan tune's (Mass, Coeff) intervals; scans without a tune or without intervals get
		/// no entry, so their values are not scaled.
		/// </summary>
		private readonly Dictionary<MethodScan, Func<double, double>> _massToCoeff = new Dictionary<MethodScan, Func<double, double>>();

		/// <summary>
		/// The single buffer that every frame is added into and every filtered result is written
		/// back to; it also serves as the lock for Reset and Add.
		/// </summary>
		private readonly ScanBuilded _scan = new ScanBuilded(0, 0, false);
		private Method _method;

		private bool _isScanBuildedEventEnabled;

		private readonly FrameContext _context;

		private void RaiseScanBuilded(ScanBuilded scan)
		{
			if (!_isScanBuildedEventEnabled) return;

			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot leave a null to invoke.
			Action<ScanBuilded> handler = ScanBuilded;

			if (handler != null) handler(scan);
		}

		public uint AnalyseFrameCounter { get; private set; }
		public MsdAppConfig MsdAppConfig { get; set; }

		public event Action<ScanBuilded> ScanBuilded;

		public ScanBuilder(FrameContext context)
		{
			_context = context;
		}

		public void Reset(Method method, bool isScanBuildedEventEnabled)
		{

			lock (_scan)
			{
				_spike3DFilter.Clear();
				_method = method;
				_isScanBuildedEventEnabled = isScanBuildedEventEnabled;

				// Zero makes Add skip frames until one arrives whose analysis and scan counters
				// are both zero.
				this.AnalyseFrameCounter = 0;
				_scan.Clear();
			}
			var appConfig = this.MsdAppConfig;
			if (appConfig != null) {
				appConfig.RaiseOnSave();
			}
			_massToCoeff.Clear();
            if (method != null)
            {
                foreach (var scan in method.Segments.SelectMany(segment => segment.Scans))
                {
                    var tune = scan.Tune;
                    if (tune == null) continue;

                    var intervals = tune.Intervals;
                    if (intervals.Length == 0) continue;

                    _massToCoeff.Add(scan, new SteppedChange<double>(intervals.Select(interval =>
                        new KeyValuePair<double, double>(interval.Mass, interval.Coeff)), 1.0).Time2Value);
                }
            }
		}

		private static MethodScan GetMethodScan(Method method, ScanBuilded scan)
		{
			if (method != null)
			{
				var segmentIndex = scan.SegmentIndex;
				// When GetSegmentEndTime(-1) is positive, the frame's segment index is one higher
				// than the list index: SegmentIndex 1 selects Segments[0], and 0 becomes -1 and
				// yields null.
				if(method.GetSegmentEndTime(-1) > TimeSpan.Zero)
					segmentIndex--;

				if (segmentIndex >= 0 && segmentIndex < method.Segments.Count)
				{
					var segment = method.Segments[segmentIndex];
					if (scan.ScanIndex >= 0 && scan.ScanIndex < segment.Scans.Count)
					{
						return segment.Scans[scan.ScanIndex];
					}
				}
			}
			return null;
		}

		private void CalcAndNotify()
		{
			if (_method != null && _method.IsElectrometer)
			{
				_scan.Values.AddRange(_scan.AdcValues.Select(v => (double) v));
			}
			else if (_context.Identify.Flags.HasFlag(IdentifyFlags.ElectDataInt32))
			{
				_scan.Values.AddRange(_scan.AdcValues.Select(value => value / 32.0 * 4100));
			}
			else
			{
				// Samples up to 0x1000 scale as value/32*4100, so 4096 gives 524800; above that,
				// each step adds 65536/61560 before scaling, so 4097 gives (32768/61560 +
				// 128)*4100 ≈ 526982. The long subtraction keeps the 16-bit shift from overflowing
				// int.
				_scan.Values.AddRange(_scan.AdcValues.Select((int value) => (value <= 0x1000 ? value / 32.0 : (((value - 0x1000L) << 16) - 0x8000) / 61560.0 + 128) * 4100));
			}

		    var appConfig = this.MsdAppConfig;
		    // Smoothing runs in place, and only when a config is set.
		    if (appConfig != null) _smoothFilter.Run(_scan.Values, appConfig.SmoothFilterHalfWidth);

			var methodScan = GetMethodScan(_method, _scan);
			if (methodScan != null)
			{
				var valuesIndexToMass = _scan.ValuesIndexToMass;
				Func<double, double> massToCoeff;
				if (_massToCoeff.TryGetValue(methodScan, out massToCoeff))
				{
					for (var valueIndex = 0; valueIndex < _scan.Values.Count; valueIndex++)
					{
						// Each value is multiplied by the coefficient for the mass that its index
						// maps to.
						_scan.Values[valueIndex] *= massToCoeff(valuesIndexToMass(valueIndex));
					}
				}
			}

			NotifyNext(_scan);
			RaiseScanBuilded(_scan);
		}

		/// <summary>
		/// With the spike filter on, the filter decides when scans leave and may call CalcAndNotify
		/// for none, one or several of them. When add is false, the filter is flushed, then the
		/// stream is completed and the event receives null as its end marker.
		/// </summary>
		private void Add2(bool add)
		{
		    var appConfig = this.MsdAppConfig;
		    if (appConfig != null && appConfig.Spike3DFilterOp != Spike3DFilterOp.None)
			{
				_spike3DFilter.Run(_scan, add, appConfig.Spike3DFilterOp, CalcAndNotify);
			}
			else if (add)
			{
				CalcAndNotify();
			}

			if (!add)
			{
				NotifyCompleted();
				RaiseScanBuilded(null);
			}
		}

		public void Add(ElectDataReadable frame, ILogWriter log)
		{
			// A null frame marks the end of the data: pending scans are flushed and observers are
			// completed.
			if (frame == null)
			{
				lock (_scan)
				{
					Add2(false);
				}
				return;
			}

			// After Reset, frames are skipped until one opens the analysis with both counters at
			// zero. After that, each frame must carry the next analysis counter. On a mismatch the
			// frame is logged and dropped, and the expected number is not advanced.
			if (AnalyseFrameCounter == 0)
			{
				if (frame.AnalyseFrameCounter != 0 || frame.ScanFrameCounter != 0)
					return;
			}
			else if (AnalyseFrameCounter != frame.AnalyseFrameCounter)
			{
				log.Error("Unexpected analyse frame counter: expected #{0}, received #{1}", AnalyseFrameCounter, frame.AnalyseFrameCounter);
				return;
			}

			AnalyseFrameCounter = frame.AnalyseFrameCounter + 1;

			lock (_scan)
			{
				// A scan counter of zero or less starts a new scan in the buffer.
				if (frame.ScanFrameCounter <= 0)
				{
					_scan.Clear();
				}

				_scan.AdcValues.AddRange(frame.Values);

				if (frame.IsLastScanFrame)
				{
					// Each unit of frame time becomes 100 ticks (10 µs), or 300 ticks on old
					// electronics.
					_scan.Time = TimeSpan.FromTicks(frame.Time * (Msd.IsElectronicsOld ? 300 : 100));
					_scan.SegmentIndex = frame.SegmentIndex;
					_scan.ScanIndex = frame.ScanIndex;

					var methodScan = GetMethodScan(_method, _scan);
					if (methodScan != null)
					{
						var scanCorrection = new ScanCorrection(methodScan, _method);
						// Only the last Count samples are kept: for example, 1050 samples received
						// with a Count of 1000 lose the first 50.
						if (_scan.AdcValues.Count > scanCorrection.Count)
						{
							_scan.AdcValues.RemoveRange(0, _scan.AdcValues.Count - scanCorrection.Count);
						}

						_scan.MinMass = methodScan.MinMass;
						_scan.MaxMass = methodScan.MaxMass;
						_scan.IsSim = methodScan.IsSim;
					}

					Add2(true);
				}
			}
		}
	}
}
