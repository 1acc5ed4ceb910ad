/*
 * Defines the units that turn a counter's TimeSpan into a shown whole number, each pairing a
 * localized name with a conversion delegate.
 */
using System;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.MsdOld.Properties;

namespace Rennodex.Panel.MsdOld.Maintenance
{
	static class MsdCountersUnits
	{
		public static MsdCounterUnit HoursUnit
		{
			get
			{
				// Each read builds a new unit. AwayFromZero rounds 2.5 hours to 3, where the
				// default banker's rounding would give 2.
				return new MsdCounterUnit(Resources.MsdCountersUnits_HoursUnit,
				                          span => (int) Math.Round(span.TotalHours, MidpointRounding.AwayFromZero));
			}
		}

		public static MsdCounterUnit MonthsUnit
		{
			get
			{
				return new MsdCounterUnit(Resources.MsdCountersUnits_MonthsUnit,
					span => (int)Math.Round(span.TotalMonths(), MidpointRounding.AwayFromZero));
			}
		}
	}

	class MsdCounterUnit : IMsdCounterUnit
	{
		private readonly Func<TimeSpan, int> _convert;

		public MsdCounterUnit(string name, Func<TimeSpan, int> convert)
		{
			_convert = convert;
			Name = name;
		}

		public string Name { get; private set; }

		public int Convert(TimeSpan source)
		{
			return _convert(source);
		}
	}
}
