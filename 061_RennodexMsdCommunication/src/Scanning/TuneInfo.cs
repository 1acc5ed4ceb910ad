/*
 * Keeps the identifying fields of a tune and normalises them on assignment. Equality, hashing and
 * text output are all based on the key/value list Pairs, which subclasses extend.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Rennodex.Msd.Communication.Helpers;

namespace Rennodex.Msd.Communication.Scanning
{
	[Serializable]
	public class TuneInfo : ITuneInfo
	{
		private DateTime _timeStamp;
		private char _ionizationType;
		private sbyte _ionizationPolarity;

		public const char ElectronIonization = 'E';
		public const char ChemicalIonization = 'C';

		public const sbyte PositiveIonization = 1;
		public const sbyte NegativeIonization = -1;

		[XmlAttribute]
		public string InstrumentId { get; set; }

		[XmlAttribute]
		public DateTime TimeStamp
		{
			get { return _timeStamp; }
			set
			{
				// The value is converted to UTC and cut to whole seconds, so 12:34:56.789 becomes
				// 12:34:56, and stamps that differ only below a second are equal under Equals.
				value = value.ToUniversalTime();
				_timeStamp = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Utc);
			}
		}

		[XmlIgnore]
		public char IonizationType
		{
			get { return _ionizationType; }
			// Only 'C' or 'c' gives chemical ionization; any other character becomes 'E'.
			set { _ionizationType = char.ToUpperInvariant(value) == ChemicalIonization ? ChemicalIonization : ElectronIonization; }
		}

		[XmlAttribute("IonizationType")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string IonizationTypeAsString
		{
			get { return IonizationType.ToString(); }
			// The XML string form: null or empty gives 'E', and otherwise only the first character
			// counts.
			set { IonizationType = string.IsNullOrEmpty(value) ? ElectronIonization : value[0]; }
		}

		[XmlAttribute]
		public sbyte IonizationPolarity
		{
			get { return _ionizationPolarity; }
			// Zero and positive values become 1, and negative values become -1.
			set { _ionizationPolarity = value >= 0 ? PositiveIonization : NegativeIonization; }
		}

		[XmlAttribute]
		public double RfDetectorTemperature { get; set; }

		internal void UpdateTimeStamp()
		{
			TimeStamp = DateTime.UtcNow;
		}

		internal string GenerateFileName()
		{
			// For example, type E, positive polarity and id X give "E+ X " followed by the
			// local-time stamp text.
			return IonizationType + ((IonizationPolarity >= 0) ? "+ " : "- ") + InstrumentId + " " + Timestamp.Create(TimeStamp.ToLocalTime());
		}

		protected KeyValuePair<string, object> Pair(string key, object value)
		{
			return new KeyValuePair<string, object>(key, value);
		}

		public virtual IEnumerable<KeyValuePair<string, object>> Pairs
		{
			get
			{
				yield return Pair("InstrumentId", InstrumentId);
				yield return Pair("TimeStamp", TimeStamp.ToLocalTime());
				yield return Pair("Ionization", IonizationType.ToString() + (IonizationPolarity >= 0 ? '+' : '-'));
				yield return Pair("RfDetectorTemperature", RfDetectorTemperature);
			}
		}

		public override bool Equals(object obj)
		{
			var tuneInfo = obj as TuneInfo;
			if (tuneInfo == null) return false;

			// The pairs from both sides are grouped by key, and every key must occur exactly twice
			// with equal values. A key present on one side only, as when comparing a Tune with a
			// plain TuneInfo, makes the two unequal.
			return Pairs.Concat(tuneInfo.Pairs).GroupBy(pair => pair.Key).All(g => g.Count() == 2 && Equals(g.ElementAt(0).Value, g.ElementAt(1).Value));
		}

		public override int GetHashCode()
		{
			// XORs the value hashes without the keys, which keeps equal objects at equal hashes.
			return Pairs.Aggregate(0, (current, pair) => current ^ (pair.Value != null ? pair.Value.GetHashCode() : 0));
		}

		public TuneInfo()
		{
			TimeStamp = DateTime.UtcNow;
			IonizationType = ElectronIonization;
			IonizationPolarity = PositiveIonization;
		}

		public override string ToString()
		{
			var result = new StringBuilder();
			foreach (var pair in Pairs)
			{
				// Keys are padded to 23 characters so that the '=' signs line up.
				result.Append(pair.Key.PadRight(23)).Append(" = ").Append(pair.Value).AppendLine();
			}
			return result.ToString();
		}
	}
}
