/*
 * Derives a scan's sample count, its lowered start mass and its sweep duration from a method scan
 * and its mode.
 */
using System;

namespace Rennodex.Msd.Communication.Scanning
{
	internal struct ScanCorrection
	{
		public readonly int Count;
		public readonly double MinMass;
		public readonly double Duration;

		public ScanCorrection(MethodScan scan, IMethodMode mode)
		{
			var rate = scan.Rate;
			var k = rate*(mode.IsFastSim ? 0.002 : 0.003);
			// k is capped so the start never falls below mass 1: rate 1000 outside fast SIM gives
			// k = 3, while a MinMass of 2 caps k to 1.
			if (k > scan.MinMass - 1)
			{
				k = scan.MinMass - 1;
			}

			if (mode.IsElectrometer)
			{
				Count = (int) Math.Round(scan.Duration / 5.12e-6);
				MinMass = scan.MinMass - k;
			}
			else
			{
				var samplesPerMass = scan.GetSamplesPerMass(mode);
				Count = (int)Math.Round((scan.MaxMass - scan.MinMass) * samplesPerMass);
				MinMass = Math.Round((scan.MinMass - k)*samplesPerMass)/samplesPerMass;
			}
			Duration = (scan.MaxMass - MinMass)/rate;
		}
	}
}
