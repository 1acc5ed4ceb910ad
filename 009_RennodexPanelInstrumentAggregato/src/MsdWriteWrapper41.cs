/*
 * Connects an MSD instrument to a chromatogram writer. The constructor writes scan metadata, built
 * from the instrument's method packet, to a scan file and subscribes to the instrument's scan
 * events and the writer's server updates. For "mrm" or "tsim" modes it also fills the
 * chromatogram's component table. Each built profile scan, and each built centroid scan not
 * flagged as fake, is written together with its method scan, which is found by segment and scan
 * index. On a server update the sender pushes data and then scans. Dispose removes both handlers
 * and disposes the file writer.
 */
using System.Collections.Generic;
using System.Linq;
using Analytic4.Model;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.Common;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model.MRM;
using Rennodex.Panel.MSD.Model.Mode;
using Range = Rennodex.Panel.MSD.Range;

namespace Rennodex.Panel.Instrument.Aggregator {
	class MsdWriteWrapper41 : IMsdWriteWrapper {
		private readonly ChromatogramWriter _chromatogramWriter;
		private readonly MsdScanFileWriter41 _msdScansFileWriter;
		private readonly MsdScanSender _msdScansSender;

		private readonly MethodPacket _originalMethod;
		private readonly MrmWritable _mrmWritable;

		private readonly UiMsdMethod _mode;
		private MSDPanelComponents _msdQ3;

		public MsdWriteWrapper41(IMSDInstrument instrument, ChromatogramWriter chromatogramWriter) {
			_chromatogramWriter = chromatogramWriter;

			Instrument = instrument;
			_mode = Instrument.MsdMode as UiMsdMethod;
			_originalMethod = instrument.OriginalMethod as MethodPacket;
			_mrmWritable = instrument.MrmWritable as MrmWritable;

			_chromatogramWriter.OnServerUpdate += OnServerUpdate;
			instrument.ScanBuilded += ScanBuilded;
			_msdScansFileWriter = new MsdScanFileWriter41(chromatogramWriter.Wrapper.ChromatogramPath);
			_msdScansSender = new MsdScanSender(
				chromatogramWriter._client,
				_msdScansFileWriter,
				chromatogramWriter.Project,
				() => chromatogramWriter.Chromatogram
			);
			// Metadata is written once, from the original method, before any component table is
			// attached to the chromatogram.
			_msdScansFileWriter.WriteMsScanData(GetMSData41(_originalMethod, _mrmWritable, Instrument.MSDType));
			_chromatogramWriter.Wrapper.Chromatogram.msd_data ??= new A4MSData();
			// A null mode skips this block. AdjustMrm is tried first, and the mode's own MRM table
			// is used only when there is no MrmWritable. If both give up, `_msdQ3` stays null and
			// the chromatogram gets no components.
			if (_mode?.CurrentScanMode is "mrm" or "tsim") {
				if (!AdjustMrm()) {
					AdjustChina();
				}

				_chromatogramWriter.Wrapper.Chromatogram.msd_data.msd_components = _msdQ3;
			}
		}

		/// <summary>
		/// Builds one component per MrmWritable component, sets the q3 flag, and returns false only
		/// when there is no MrmWritable. Scans are grouped by MassNumber, and only the first scan
		/// of each group counts. Its range becomes a midpoint, e.g. Min 100 and Max 102 give 101.
		/// `masses` and `precursors` use the same grouping, so their indexes line up. A missing
		/// range falls back to a default Range.
		/// </summary>
		private bool AdjustMrm() {
			if (_mrmWritable == null) {
				return false;
			}

			_msdQ3 = new MSDPanelComponents() {
				q3 = _mrmWritable.IsQ3,
			};
			var list = new List<MSDPanelComponent>();
			foreach (var c in _mrmWritable.Components) {
				list.Add(new MSDPanelComponent {
					name = c.Name,
					masses = c.Scans
						.GroupBy(s => s.MassNumber)
						.Select(sc => sc.FirstOrDefault()?.Masses ?? new Range())
						.Select(r => (r.Max + r.Min) / 2)
						.ToArray(),
					precursors = c.Scans
						.GroupBy(s => s.MassNumber)
						.Select(sc => sc.FirstOrDefault()?.Precursors ?? new Range())
						.Select(r => (r.Max + r.Min) / 2)
						.ToArray(),
					time = c.RetentionTime,
					window = c.WindowWidth,
				});
			}

			_msdQ3.components = list.ToArray();

			return true;
		}

		/// <summary>
		/// Groups scans by the upper bound of MassQ1 and takes the first scan of each group. That
		/// scan's MassQ1 midpoint goes into `masses` and its collision energy (0 when null) into
		/// `energy`, at matching indexes. The q3 flag is left at its default.
		/// </summary>
		private void AdjustChina() {
			if (_mode == null || _mode.MrmScan.Components.Length == 0) {
				return;
			}

			_msdQ3 = new MSDPanelComponents();
			var component = new List<MSDPanelComponent>();
			foreach (var c in _mode.MrmScan.Components) {
				component.Add(new MSDPanelComponent {
					name = c.Name,
					time = c.RetentionTime,
					masses = c.Scans
						.GroupBy(s => s.MassQ1.Max)
						.Select(s => (s.First().MassQ1.Max + s.First().MassQ1.Min) / 2)
						.ToArray(),
					window = c.WindowWidth,
					energy = c.Scans
						.GroupBy(s => s.MassQ1.Max)
						.Select(s => s.First().CollisionEnergy ?? 0)
						.ToArray(),
				});
			}

			_msdQ3.components = component.ToArray();
		}

		public IMSDInstrument Instrument { get; }

		internal static A4MSDataV41Ex GetMSData41(MethodPacket method, MrmWritable mrmWritable, MSDType msdType) {
			var data = new A4MSDataV41Ex();
			var sources = new List<string>();
			// "sim" is added if any scan is SIM and "scan" if any is not, so a mixed method lists
			// both. With no scans the list is empty.
			if (method.Segments.SelectMany(s => s.Scans).Any(s => s.IsSim)) {
				sources.Add("sim");
			}

			if (method.Segments.SelectMany(s => s.Scans).Any(s => !s.IsSim)) {
				sources.Add("scan");
			}

			data.sources = sources.ToArray();
			data.isProfile = method.ScanFormat > 1;
			data.isQ3 = mrmWritable?.IsQ3 ?? false;

			var scanAdds = new List<A4ScanV41Adds>();
			// Segment numbers become 1-based when the first segment begins after time zero.
			// GetMethodScan undoes the same shift.
			var i = method.Segments.Length == 0 || method.Segments[0].BeginTime10us <= 0 ? 0 : 1;
			for (var segmentNumber = 0; segmentNumber < method.Segments.Length; segmentNumber++) {
				var segment = method.Segments[segmentNumber];
				for (var scanNumber = 0; scanNumber < segment.Scans.Length; scanNumber++) {
					var scan = segment.Scans[scanNumber];
					// For these two types the quadrupole selected by ScanQ gives the start and end
					// mass, and the other one gives preMass1 and preMass2. For all other types the
					// precursor fields stay null.
					var d = msdType is MSDType.Q1qplus or MSDType.Q1rplus;
					var ranges0 = d ? (segment.ScanQ == 2 ? scan.MassesQ2 : scan.MassesQ1) : scan.MassesQ1;
					var ranges1 = d ? (segment.ScanQ == 2 ? scan.MassesQ1 : scan.MassesQ2) : null;
					var info = new A4ScanV41Adds {
						startMass = ranges0.Min,
						endMass = ranges0.Max,
						isSim = scan.IsSim,
						numSegment = segmentNumber + i,
						numScanInGroup = scanNumber,
						preMass1 = ranges1?.Min,
						preMass2 = ranges1?.Max,
						polarity = scan.IonizationPolarity == 43 ? 1 : 2,
						settings = MSD.Helpers.StrBuilder.GetString(scan.TuneKey),
						energy = scan.CollisionEnergy,
					};
					// Packs the unshifted segment index into the high 16 bits and the scan index
					// into the low 16 bits, e.g. segment 2, scan 5 gives 0x00020005 (131077). This
					// is the key used for the MrmWritable lookup.
					var paramId = (uint)(segmentNumber << 16 | scanNumber);
					if (mrmWritable != null) {
						info.components = mrmWritable[paramId]?
							.Select(c => c.Name).ToArray();
					}

					scanAdds.Add(info);
				}
			}

			data.scanAdds = scanAdds.ToArray();

			return data;
		}

		/// <summary>
		/// Does nothing unless the 4.1 uploader flag is set. Data is sent before scans.
		/// </summary>
		private void OnServerUpdate(ChromatogramWriter chromatogramWriter, string project, int chromatogram) {
			if (!Nc.Analysing.ChromatogramUploader.Is4_1) {
				return;
			}

			_msdScansSender.SendData();
			_msdScansSender.SendScans();
		}

		private void ScanBuilded(IMSDInstrument instrument, object s) {
			// The offset is zero, so the callback leaves numSegment unchanged.
			const int segmentOffset = 0;

			switch (s) {
				// Centroid scans that MrmWritable reports as fake are dropped. Scan objects of any
				// other type are ignored.
				case CentroidScan c when !(_mrmWritable?.IsFakeScan(c.Id) ?? false):
					_msdScansFileWriter.WriteScan(c, GetMethodScan(_originalMethod, c), s => { s.numSegment -= segmentOffset; });
					break;
				case ProfileScan p:
					_msdScansFileWriter.WriteScan(p, GetMethodScan(_originalMethod, p), s => { s.numSegment -= segmentOffset; });
					break;
			}
		}

		/// <summary>
		/// Removes the same one-segment shift that GetMSData41 adds, e.g. NumSegment 1 maps to
		/// Segments[0] when the first segment starts after zero. An index outside the arrays
		/// throws.
		/// </summary>
		private static MethodScan GetMethodScan(MethodPacket method, IScan scan) {
			var i = method.Segments.Length == 0 || method.Segments[0].BeginTime10us <= 0 ? 0 : 1;
			return method.Segments[scan.NumSegment - i].Scans[scan.NumScanInGroup];
		}

		public void Dispose() {
			Instrument.ScanBuilded -= ScanBuilded;
			_chromatogramWriter.OnServerUpdate -= OnServerUpdate;
			_msdScansFileWriter?.Dispose();
		}
	}
}
