/*
 * Holds tuning parameters with their defaults and derives the detector multiplier voltage and the
 * RF DAC code from them. Pairs lists every value after the base ones, and TuneInfo's Equals,
 * GetHashCode and ToString are built on that list. The IFlashSerializable methods read and write a
 * fixed binary layout, in the same order, of the scalar values and exactly three detector
 * coefficients. Intervals, InstrumentId and RfDetectorTemperature are not part of that layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Rennodex.Msd.Communication.Scanning
{
	[Serializable]
	public class Tune : TuneInfo, IFlashSerializable
	{
		private const int DetectorCoeffsLength = 3;

		/// <summary>
		/// Neither array is null after construction, because the setters turn null into an empty
		/// array.
		/// </summary>
		private double[] _detectorCoeffs;
		private TuneInterval[] _intervals;
		
		internal const ushort Version = 0;

		public double FastResolutionIntercept { get; set; }
		public double SlowResolutionIntercept { get; set; }
		public double FastMassIntercept { get; set; }
		public double SlowMassIntercept { get; set; }
		public double ResolutionSlope { get; set; }
		public double MassSlope { get; set; }
		public double FastScanRate { get; set; }
		public double SlowScanRate { get; set; }
		public double IonOffsetMax { get; set; }
		public double IonOffsetMin { get; set; }
		public double MaxMass { get; set; }
		public double DetectorGain { get; set; }

		[XmlArrayItem("DetectorCoeff")]
		public double[] DetectorCoeffs
		{
			get { return _detectorCoeffs; }
			set { _detectorCoeffs = value ?? new double[0]; }
		}

		public double TransferLineTemperature { get; set; }
		public double IonSourceTemperature { get; set; }
		public double PrefilterOffset { get; set; }
		public double Lens3Voltage { get; set; }
		public double Lens2Voltage { get; set; }
		public double Lens1Voltage { get; set; }
		public double ElectronLensVoltage { get; set; }
		public double EmissionCurrent { get; set; }
		public double ElectronEnergy { get; set; }
		public double DcRfGain { get; set; }

		[XmlArrayItem("Interval")]
		public TuneInterval[] Intervals
		{
			get { return _intervals; }
			set { _intervals = value ?? new TuneInterval[0]; }
		}

		public override IEnumerable<KeyValuePair<string, object>> Pairs
		{
			get
			{
				foreach (var pair in base.Pairs)
				{
					yield return pair;
				}
				yield return Pair("FastResolutionIntercept", FastResolutionIntercept);
				yield return Pair("SlowResolutionIntercept", SlowResolutionIntercept);
				yield return Pair("FastMassIntercept", FastMassIntercept);
				yield return Pair("SlowMassIntercept", SlowMassIntercept);
				yield return Pair("ResolutionSlope", ResolutionSlope);
				yield return Pair("MassSlope", MassSlope);
				yield return Pair("FastScanRate", FastScanRate);
				yield return Pair("SlowScanRate", SlowScanRate);
				yield return Pair("IonOffsetMax", IonOffsetMax);
				yield return Pair("IonOffsetMin", IonOffsetMin);
				yield return Pair("MaxMass", MaxMass);
				yield return Pair("DetectorGain", DetectorGain);
				// Coefficients appear as K0, K1 and so on, and intervals as M0, M1 and so on with
				// "mass: coeff" text, so two tunes with a different number of either are unequal
				// under Equals.
				for (int i = 0; i < DetectorCoeffs.Length; i++)
				{
					yield return Pair("K" + i, DetectorCoeffs[i]);
				}
				yield return Pair("TransferLineTemperature", TransferLineTemperature);
				yield return Pair("IonSourceTemperature", IonSourceTemperature);
				yield return Pair("PrefilterOffset", PrefilterOffset);
				yield return Pair("Lens3Voltage", Lens3Voltage);
				yield return Pair("Lens2Voltage", Lens2Voltage);
				yield return Pair("Lens1Voltage", Lens1Voltage);
				yield return Pair("ElectronLensVoltage", ElectronLensVoltage);
				yield return Pair("EmissionCurrent", EmissionCurrent);
				yield return Pair("ElectronEnergy", ElectronEnergy);
				yield return Pair("DcRfGain", DcRfGain);
				for (int i = 0; i < Intervals.Length; i++)
				{
					var interval = Intervals[i];
					yield return Pair("M" + i, interval.Mass + ": " + interval.Coeff);
				}
			}
		}

		/// <summary>
		/// Multiplier voltage against gain: ln(V) = K0 + K1 ln(G) + K2 ln(G)^2, with these coefficients until
		/// the detector is tuned.
		/// </summary>
		private static readonly double[] DefaultDetectorCoeffs = { 5.7, 0.13, 0 };

		public double[] GetDetectorCoeffs()
		{
			// Anything other than exactly three coefficients, such as the empty array left by the
			// constructor, falls back to the defaults.
			return DetectorCoeffs.Length == DetectorCoeffsLength ? DetectorCoeffs : DefaultDetectorCoeffs;
		}

		/// <summary>
		/// The multiplier voltage for the gain, for DetectorGain when none is given.
		/// </summary>
		public double CalcMultiplierVoltage(double? gain)
		{
			// With the default coefficients and a gain of 1e5, ln G ≈ 11.51, so the voltage is
			// exp(5.7 + 0.13·11.51) = exp(7.20) ≈ 1335.
			return Math.Exp(Helpers.Polynomial.CalcValue(GetDetectorCoeffs(), Math.Log(gain ?? DetectorGain)));
		}

		/// <summary>
		/// The RF DAC code (0..65535 over 1..MaxMass) that puts the mass on the detector at the scan rate: the
		/// mass line of the slow and fast intercepts, the intercept taken between them by the rate.
		/// </summary>
		public double Rf(double scanRate, double mass)
		{
			// k is the rate's position between the slow and fast rates, clamped to 0..1. If
			// FastScanRate is not above SlowScanRate, k is 0 and the slow intercept is used, which
			// avoids a zero divisor. With the defaults, rate 1550 gives k = 0.5 and an intercept
			// of 42, and mass 600.5 then gives 32767.5·0.9 + 42 = 29532.75.
			var k = FastScanRate > SlowScanRate ? Math.Max(0, Math.Min(1, (scanRate - SlowScanRate) / (FastScanRate - SlowScanRate))) : 0;
			var intercept = SlowMassIntercept + (FastMassIntercept - SlowMassIntercept) * k;
			return ((mass - 1) * 65535 / (MaxMass - 1)) * MassSlope + intercept;
		}

		public Tune()
		{
			// Passing null through the setters leaves both arrays empty; the resolution values,
			// PrefilterOffset and DcRfGain stay at 0.
			DetectorCoeffs = null;
			Intervals = null;

			FastMassIntercept = 60;
			SlowMassIntercept = 24;
			MassSlope = 0.9;
			
			FastScanRate = 3000;
			SlowScanRate = 100;
			
			IonOffsetMax = -3;
			IonOffsetMin = -3;
			MaxMass = 1200;
			DetectorGain = 1e5;
			
			TransferLineTemperature = 125;
			IonSourceTemperature = 125;
			Lens3Voltage = -25;
			Lens2Voltage = -8;
			Lens1Voltage = -25;
			ElectronLensVoltage = 15;
			EmissionCurrent = 100;
			ElectronEnergy = 70;
		}

		void IFlashSerializable.Read(BinaryReader reader)
		{
			// Fields are read in exactly the order Write emits them, so any change must be made in
			// both methods.
			TimeStamp = DateTime.FromBinary(reader.ReadInt64());
			IonizationType = reader.ReadChar();
			IonizationPolarity = reader.ReadSByte();
			FastResolutionIntercept = reader.ReadDouble();
			SlowResolutionIntercept = reader.ReadDouble();
			FastMassIntercept = reader.ReadDouble();
			SlowMassIntercept = reader.ReadDouble();
			ResolutionSlope = reader.ReadDouble();
			MassSlope = reader.ReadDouble();
			FastScanRate = reader.ReadDouble();
			SlowScanRate = reader.ReadDouble();
			IonOffsetMax = reader.ReadDouble();
			IonOffsetMin = reader.ReadDouble();
			MaxMass = reader.ReadDouble();
			DetectorGain = reader.ReadDouble();
			// Always three coefficients, matching the three doubles that Write emits.
			DetectorCoeffs = new double[DetectorCoeffsLength];
			for (var i = 0; i < DetectorCoeffs.Length; i++)
			{
				DetectorCoeffs[i] = reader.ReadDouble();
			}
			TransferLineTemperature = reader.ReadDouble();
			IonSourceTemperature = reader.ReadDouble();
			PrefilterOffset = reader.ReadDouble();
			Lens3Voltage = reader.ReadDouble();
			Lens2Voltage = reader.ReadDouble();
			Lens1Voltage = reader.ReadDouble();
			ElectronLensVoltage = reader.ReadDouble();
			EmissionCurrent = reader.ReadDouble();
			ElectronEnergy = reader.ReadDouble();
			DcRfGain = reader.ReadDouble();
		}

		void IFlashSerializable.Write(BinaryWriter writer)
		{
			// The stamp is refreshed first, so the stored time is the write time, and this
			// object's TimeStamp changes as well.
			UpdateTimeStamp();

			writer.Write(TimeStamp.ToBinary());
			writer.Write(IonizationType);
			writer.Write(IonizationPolarity);
			writer.Write(FastResolutionIntercept);
			writer.Write(SlowResolutionIntercept);
			writer.Write(FastMassIntercept);
			writer.Write(SlowMassIntercept);
			writer.Write(ResolutionSlope);
			writer.Write(MassSlope);
			writer.Write(FastScanRate);
			writer.Write(SlowScanRate);
			writer.Write(IonOffsetMax);
			writer.Write(IonOffsetMin);
			writer.Write(MaxMass);
			writer.Write(DetectorGain);
			for (int i = 0; i < DetectorCoeffsLength; i++)
			{
				// Missing coefficients are written as 0.0 so the layout always holds three
				// doubles.
				writer.Write((DetectorCoeffs.Length > i) ? (DetectorCoeffs[i]) : 0.0);
			}
			writer.Write(TransferLineTemperature);
			writer.Write(IonSourceTemperature);
			writer.Write(PrefilterOffset);
			writer.Write(Lens3Voltage);
			writer.Write(Lens2Voltage);
			writer.Write(Lens1Voltage);
			writer.Write(ElectronLensVoltage);
			writer.Write(EmissionCurrent);
			writer.Write(ElectronEnergy);
			writer.Write(DcRfGain);
		}
	}
}
