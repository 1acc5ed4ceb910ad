using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Analytic4.MSD.Converter;
using Analytic4.Model;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	/// <summary>
	/// Creates one write wrapper per mass-spectrometer instrument and attaches the instruments'
	/// rule slots to the chromatogram being written.
	/// </summary>
	public class MsdWriter : IDisposable
	{
		private readonly ConcurrentDictionary<IMSDInstrument, IMsdWriteWrapper> _wrappers = new ConcurrentDictionary<IMSDInstrument, IMsdWriteWrapper>();
		private readonly ChromatogramWriter _chromatogramWriter;
		private readonly SessionChannels _sessionChannels;
		private readonly string _directory;

		public MsdWriter(IMSDInstrument[] instruments, ChromatogramWriter chromatogramWriter)
		{
			_chromatogramWriter = chromatogramWriter;
			_sessionChannels = chromatogramWriter.SessionChannels;
			// The folder is the chromatogram's own folder, so MSD output sits beside its other
			// files. It is created here if it does not exist yet.
			_directory = Path.Combine(chromatogramWriter.Wrapper.GetDir());
			if (!Directory.Exists(_directory))
				Directory.CreateDirectory(_directory);
			// Sizes the rules array to the instrument count so that each wrapper can fill the slot
			// matching its index.
			_chromatogramWriter.Wrapper.Chromatogram.msd_data = new A4MSData
			{
				count = instruments.Length,
				rules = new A4MSRulesDefinition[instruments.Length]
			};
			instruments
				.Select((instrument, index) => new {instrument, index})
				.ProcessAll(i => { SubscribeInstrument(i.instrument, i.index); });
		}

		private void SubscribeInstrument(IMSDInstrument instrument, int index)
		{
			// Only the non-4.1 wrapper receives the index. A later subscription for the same
			// instrument replaces the earlier wrapper in the map.
			_wrappers[instrument] = ChromatogramUploader.Is4_1
				? new MsdWriteWrapper41(instrument, _chromatogramWriter) as IMsdWriteWrapper
				: new MsdWriteWrapper(instrument, _chromatogramWriter, index);
		}

		public void Dispose()
		{
			_wrappers.ProcessAll(w => { w.Value.Dispose(); });
		}

		/// <summary>
		/// Returns one scan per requested time window, read from the first non-4.1 wrapper. In 4.1
		/// mode it returns null instead of an empty array.
		/// </summary>
		public A4MidScan[] GetScan(A4S_MSDTime[] time)
		{
			if (ChromatogramUploader.Is4_1)
				return null;
			var msdata = _wrappers.Values.OfType<MsdWriteWrapper>().FirstOrDefault()?.MsRecordProcess?.GetMSData();
			var midScans = new List<MidScan>();
			foreach (var t in time)
				midScans.Add(msdata.GetMidScan((float) t.startTime!.Value, (float) (t.endTime ?? t.startTime)!.Value));
			return midScans.Select(A4MSUtils.Convert).ToArray();
		}

		/// <summary>
		/// Returns the settings of the first non-4.1 wrapper as uncompressed bytes. In 4.1 mode it
		/// returns an empty array.
		/// </summary>
		public byte[] GetMsdSettings()
		{
			if (ChromatogramUploader.Is4_1)
				return Array.Empty<byte>();
			using (var m = new MemoryStream())
			{
				MSDSettingsUtils.SaveToBinStreamUncompressed(_wrappers.Values.OfType<MsdWriteWrapper>().FirstOrDefault()?.Settings, m);
				var data = new byte[m.Length];
				// The stream is rewound before reading, because writing the settings leaves the
				// position at the end.
				m.Position = 0;
				m.Read(data, 0, data.Length);
				return data;
			}
		}
	}
}
