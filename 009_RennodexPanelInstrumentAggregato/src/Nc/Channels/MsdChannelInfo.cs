/*
 * Wraps one MSDChannel and its instrument to expose channel metadata through IMsdChannelInfo. Name
 * and Scan decode the channel's first scan id into a segment index and a scan index, and look the
 * scan up in the instrument's UiMsdMethod. They fall back when the mode is not a UiMsdMethod, the
 * channel has no scan ids, or the current scan mode is not "standard". Ranges converts channel
 * ranges into A4MSRange values. Several members return fixed constants, and the settable ones
 * (scan bounds, actual frequency, unit, flags) are filled in by callers.
 */
using System;
using System.Linq;
using Analytic4.Model;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RangeClasses;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.MsdQ3;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model.Mode;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;
using ScanType = Rennodex.Panel.MSD.Model.Mode.ScanType;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels
{
	public class MsdChannelInfo : IMsdChannelInfo
	{
		private readonly MSDChannel _channel;
		private readonly IMSDInstrument _instrument;
		private readonly string _componentId;

		public MsdChannelInfo(MSDChannel channel, IMSDInstrument instrument)
		{
			_channel = channel;
			_instrument = instrument;
			_componentId = GetComponentId(channel);
		}

		private static string GetComponentId(MSDChannel channel)
		{
			// Computed once in the constructor: null when the channel has no component, otherwise
			// the component name with an "@MSD@" suffix, e.g. "Benzene" becomes "Benzene@MSD@".
			return (channel.Component == null) ? null : (channel.Component.Name +"@MSD@");
		}

		public string ComponentId => _componentId;

		/// <summary>
		/// Returns null, not an empty array, when the channel has no ranges.
		/// </summary>
		public A4MSRange[] Ranges => _channel.Ranges?.Select(ToA4MSRange).ToArray();

		private static A4MSRange ToA4MSRange(Range range)
		{
			A4MSRange res = new A4MSRange();
			// Only SingleMass ranges carry a mass; every range gets its start and end.
			if (range is SingleMass sm)
				res.mass = A4UtilsMSD.ToA4Double(sm.Mass);
			res.start = A4UtilsMSD.ToA4Double(range.Start);
			res.end = A4UtilsMSD.ToA4Double(range.End);
			return res;
		}

		public string Name
		{
			get
			{
				var msdMode = _instrument.MsdMode as UiMsdMethod;
				var s3D = _instrument.DeviceMethod as DeviceMethod;
				if (msdMode == null)
				{
					// A channel named "∞" is reported as "TIC". The same substitution is used in
					// each of the three early fallbacks.
					return (_channel.Name== "∞") ? "TIC" : _channel.Name;
				}
				if (_channel.ScanIds.Count == 0)
				{
					return (_channel.Name== "∞") ? "TIC" : _channel.Name;
				}
				if (msdMode.CurrentScanMode != "standard")
				{
					return (_channel.Name== "∞") ? "TIC" : _channel.Name;
				}
				var scanId = _channel.ScanIds.First();
				// The high 16 bits give the segment and the low 16 bits give the scan, e.g. scanId
				// 0x00020005 gives segment 2 and scan index 5.
				uint segmentId = scanId >> 16;
				uint indexOfScan = scanId & UInt16.MaxValue;
				// When the device method's first segment has no scans, the segment index is
				// lowered by one before the UI method lookup, e.g. 2 becomes 1. A segment id of 0
				// wraps to uint.MaxValue, which the bounds check below then rejects.
				if (s3D.Segments.Length != 0)
				{
					var seg = s3D.Segments[0];
					if (seg.Scans.Length == 0)
						--segmentId;
				}
				// An out-of-range segment returns the raw channel name, with no "TIC"
				// substitution.
				if (segmentId >= msdMode.MsdMethod.Segments.Length)
				{
					return _channel.Name;
				}
				var segment = msdMode.MsdMethod.Segments[(int)segmentId];
				var scanUi = segment.Scans[(int)indexOfScan];
				// Every scan type listed here is named the same way by GetName. Only a value
				// missing from this list reaches the "Error Naming Enum" result.
				switch (segment.ScanType)
				{
					case ScanType.FullScan:
						return GetName(scanUi);
					case ScanType.SimScan:
						return GetName(scanUi);
					case ScanType.SIM_Q3Scan:
						return GetName(scanUi);
					case ScanType.MRM:
						return GetName(scanUi);
					case ScanType.ProductIon:
						return GetName(scanUi);
					case ScanType.Q3Scan:
						return GetName(scanUi);
					case ScanType.PrecursorIon:
					case ScanType.Q3SatelliteOnly:
					case ScanType.Q3SatelliteUnmatched:
						return GetName(scanUi);
				}
				return "Error Naming Enum";

			}
		}

		/// <summary>
		/// Repeats Name's decoding and fallbacks, but returns the UI scan itself, or null in every
		/// fallback case.
		/// </summary>
		public MethodScanUi Scan
		{
			get
			{
				var msdMode = _instrument.MsdMode as UiMsdMethod;
				var s3D = _instrument.DeviceMethod as DeviceMethod;
				if (msdMode == null)
				{
					return null;
				}
				if (_channel.ScanIds.Count == 0)
				{
					return null;
				}
				if (msdMode.CurrentScanMode != "standard")
				{
					return null;
				}
				var scanId = _channel.ScanIds.First();
				uint segmentId = scanId >> 16;
				uint indexOfScan = scanId & UInt16.MaxValue;
				if (s3D.Segments.Length != 0)
				{
					var seg = s3D.Segments[0];
					if (seg.Scans.Length == 0)
						--segmentId;
				}
				if (segmentId >= msdMode.MsdMethod.Segments.Length)
				{
					return null;
				}
				var segment = msdMode.MsdMethod.Segments[(int)segmentId];
				return segment.Scans[(int)indexOfScan];
			}
		}

		private string GetName(MethodScanUi scan)
		{
			MethodScan methodScan = scan;
			// Each quadrupole range prints as one value when min equals max, otherwise as
			// "min-max". E.g. Q1 100..100, Q2 50..80 and energy 20 give "100->50-80, E=20".
			string par1 = Math.Abs(methodScan.MassesQ1.Min - methodScan.MassesQ1.Max) < double.Epsilon ? $"{methodScan.MassesQ1.Min}" : $"{methodScan.MassesQ1.Min}-{methodScan.MassesQ1.Max}";
			string par2 = Math.Abs(methodScan.MassesQ2.Min - methodScan.MassesQ2.Max) < double.Epsilon ? $"{methodScan.MassesQ2.Min}" : $"{methodScan.MassesQ2.Min}-{methodScan.MassesQ2.Max}";
			return $"{par1}->{par2}, E={methodScan.CollisionEnergy}";
		}

		public double Frequency => _channel.Freq;

		public double ActualFrequency { get; set; }

		public ChannelDataFormat DataFormat => ChannelDataFormat.Double;

		/// <summary>
		/// Only channels with a fixed (non-floating) frequency are integrable.
		/// </summary>
		public bool Integrable => !_channel.IsFreqFloat;

		public double StartTime => _channel.StartTime;

		public double StartScan { get; set; }
		public double EndScan { get; set; }
		public int CountPerScan { get; set; }
		public bool Is3D { get; set; }
		public int Channel => -1;
		public bool Marker => true;
		public FixChannel[] FixChannels => Array.Empty<FixChannel>();
		public bool IsInitialized => true;
		public string Adds
		{
			get
			{
				// The rules are checked in order. RuleType 1 uses the channel id, a Q3 channel
				// uses its component index, and a channel named "TIC" uses "TIC"; anything else
				// uses the id. The Name check repeats the whole scan lookup.
				if (_channel.RuleType == 1)
					return _channel.Id + "";
				if (_channel is MsdQ3Channel channel)
					return channel.ComponentIndex + "";
				if (Name == "TIC")
					return "TIC";
				return _channel.Id + "";
			}
		}
		public string ShortId => "MSD";

		public string ResponseUnit { get; set; }

		public bool IsFrequencyFloat => _channel.IsFreqFloat;
		
		public uint[] ScanIds => _channel.ScanIds.ToArray();

		public bool IsQ3 { get; set; }
	}
}
