/*
 * Computes how long a scan takes: the corrected sweep duration from ScanCorrection plus the scan
 * pause that MethodFrameComposer gives for the mode.
 */
namespace Rennodex.Msd.Communication.Scanning
{
	public static class RealScan
	{
		public static double GetDuration(double minMass, double maxMass, double durationSeconds, bool isFastSim)
		{
			var scan = new MethodScan { MinMass = minMass, MaxMass = maxMass, Duration = durationSeconds };
			var mode = new Method {IsFastSim = isFastSim};
			return new ScanCorrection(scan, mode).Duration + MethodFrameComposer.GetScanPause(mode);
		}
	}
}
