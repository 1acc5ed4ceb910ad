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
			// The 4.1 wrapper writes the scans beside the chromatogram whatever the data system's
			// version; the older wrapper is not built. A later subscription for the same
			// instrument replaces the earlier wrapper in the map.
			_wrappers[instrument] = new MsdWriteWrapper41(instrument, _chromatogramWriter);
		}

		public void Dispose()
		{
			_wrappers.ProcessAll(w => { w.Value.Dispose(); });
		}

		/// <summary>
		/// Scans by time windows were read from the older wrapper's record, which is not built:
		/// there are none.
		/// </summary>
		public A4MidScan[] GetScan(A4S_MSDTime[] time)
		{
			return null;
		}

		/// <summary>
		/// The settings were read from the older wrapper's record, which is not built: there are
		/// none.
		/// </summary>
		public byte[] GetMsdSettings()
		{
			return Array.Empty<byte>();
		}
	}
}
