/*
 * Holds an array of MidScan scans as one response object.
 */
using Rennodex.A4MSD.Data.Scans;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class A4S_MSDScansResponce
	{
		public MidScan[] scans { get; set; }
	}
}
