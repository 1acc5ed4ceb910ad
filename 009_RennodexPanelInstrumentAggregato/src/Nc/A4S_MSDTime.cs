/*
 * A time window whose start and end may each be null.
 */
using System;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class A4S_MSDTime
	{
		public Nullable<double> startTime { get; set; }
		public Nullable<double> endTime { get; set; }
	}
}
