/*
 * Holds settings for one selected-ion acquisition mode, namely ion polarity, a settings string, a
 * sim length and a scan list (Tik), and raises a change notification when any of them is set. It
 * also writes them to and reads them from a stream as one size-prefixed block. Save writes two
 * size placeholders, then the version, the fields, the scans and the base data, and passes the
 * start position and both byte totals to WriteMetadata. Load reads the same layout and, after each
 * section, seeks to the recorded offset.
 */
namespace Rennodex.MSD.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;

	[Serializable]
	public class TSimChina : TSim
	{
		internal const byte VersionV2 = 2;
		internal const byte VersionV3 = 3;
		string _settings;
		bool _loading;

		public TSimChina()
		{
			Tik = new ObservableCollection<Scan>();
			// Fills the new list with one default scan covering masses 50 to 300 with a scan
			// length of 0.2.
			CheckTik();
		}

		Polarity _ionPolarity = Polarity.Positive;
		public Polarity IonPolarity
		{
			get
			{
				return _ionPolarity;
			}
			set
			{
				_ionPolarity = value;
				OnPropertyChanged("IonPolarity");
			}
		}

		public string Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
				OnPropertyChanged("Settings");
			}
		}

		double _simLength = 0.5;
		public double SimLength
		{
			get
			{
				return _simLength;
			}
			set
			{
				_simLength = value;
				OnPropertyChanged("SimLength");
			}
		}

		/// <summary>
		/// Adds the default scan only when the list is empty, so an existing list is never changed.
		/// </summary>
		void CheckTik()
		{
			var currentTik = Tik;

			if (!currentTik.Any())
			{
				currentTik.Add(new Scan
				{
					Range = new RangeValue
					{
						MinMass = 50,
						MaxMass = 300,
						ScanLength = 0.2
					}
				});
			}
		}

		private ObservableCollection<Scan> _tik;
		public ObservableCollection<Scan> Tik
		{
			get => _tik;
			private set
			{
				_tik = value;
				OnPropertyChanged("Tik");
				OnPropertyChanged("HaveTik");
			}
		}
		/// <summary>
		/// Setting true clears the list and adds back just the one default scan, so any existing
		/// scans are lost; setting false leaves the list empty.
		/// </summary>
		public bool HaveTik
		{
			get
			{
				return Tik.Any();
			}
			set
			{
				Tik.Clear();
				if (value)
					CheckTik();
				OnPropertyChanged("HaveTik");
			}
		}

		byte _version = VersionV3;
		internal byte Version
		{
			get
			{
				return _version;
			}
			private set
			{
				_version = value;
			}
		}

		/// <summary>
		/// False only when UseStoreVersion is on and the loaded version is below 3; for example,
		/// version 2 gives false.
		/// </summary>
		public bool NotNeedDelete5
		{
			get { return !UseStoreVersion || Version >= VersionV3; }
		}

		bool _useStoreVersion = false;
		public bool UseStoreVersion
		{
			get { return _useStoreVersion; }
			set { _useStoreVersion = value; }
		}

		public override int Save(Stream stream)
		{
			var result = 0;

			var stm = stream;
			//block size
			var position = stm.Position;
			result += Helper.WriteInt(stm, 0);
			//settings size
			result += Helper.WriteInt(stm, 0);
			//version
			result += Helper.WriteUByte(stm, VersionV3);

			result += Helper.WriteUByte(stm, (byte)IonPolarity);
			result += Helper.WriteString(stm, Settings);
			result += Helper.WriteDouble(stm, SimLength);

			// Counts both size ints, the version byte and the three fields, which is the offset
			// Load seeks to before reading the scans.
			var settingsSize = result;
			result += Helper.WriteInt(stm, Tik.Count);
			result += Tik.Sum((scan) => MSDSettings.SaveScan(stm, scan));
			result += base.Save(stm);

			WriteMetadata(stm, position, result, settingsSize);

			return result;
		}

		public override void Load(Stream stream)
		{
			_loading = true;

			var stm = stream;
			var position = stm.Position;
			var blockSize = Helper.ReadInt(stm);
			// Gives up and restores the start position when the block size is below 8 or larger
			// than the rest of the stream plus the four bytes just read.
			if (!Helper.In(blockSize, 8L, stm.Length - stm.Position + 4))
			{
				stm.Position = position;
				_loading = false;
				return;
			}

			var settingsSize = Helper.ReadInt(stm);
			if (!Helper.In(settingsSize, 8, blockSize))
			{
				stm.Position = position;
				_loading = false;
				return;
			}

			// A version below 2 skips the three fields, so they keep their current values.
			var version = Version = Helper.ReadUByte(stm);
			if (version >= VersionV2)
			{
				IonPolarity = MSDSettings.GetEnumValue(typeof(Polarity),
					(int)Helper.ReadUByte(stm), Polarity.Positive);

				Settings = Helper.ReadString(stm) ?? string.Empty;
				SimLength = Helper.ReadDouble(stm);
			}

			// Seeks to the recorded end of the settings, so any extra fields written after them
			// are skipped.
			if (stm.Position != position + settingsSize)
			{
				stm.Position = position + settingsSize;
			}

			var size = Helper.ReadInt(stm);
			var tik = new ObservableCollection<Scan>();
			for (var i = 0; i < size; i++)
			{
				// Each scan is limited to the bytes left in the stream, and null results are
				// dropped, so Tik can end up with fewer than size entries.
				var scan = MSDSettings.LoadScan(stm, (int)(stm.Length - stm.Position));
				if (!ReferenceEquals(scan, null))
					tik.Add(scan);
			}
			// Assigned once after the loop, so listeners get a single Tik and HaveTik
			// notification.
			Tik = tik;

			base.Load(stm);

			// Moves to the recorded block end, whatever the base data consumed.
			if (stm.Position != position + blockSize)
			{
				stm.Position = position + blockSize;
			}

			_loading = false;
		}
	}
}
