/*
 * Reads and writes the records kept on flash. The tune is the newest record of the tunes sector.
 * Service counters are stored as marks: pump counter readings and Age values taken at the last
 * reset. Each query turns those marks into elapsed times against the vacuum board's current
 * counters. Every change writes a whole new counters record, built from a copy of the newest one.
 * Public members lock the shared storage, catch exceptions, log them and return null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.Communication
{
    public partial class Flash
    {
        /// <summary>
        /// The partition table, read once from its page.
        /// </summary>
        public IList<FlashRange> Partitions
        {
            get
            {
                // Lazy sector creation reads the partition table, so this lock also guards the
                // table's one-time read.
                lock (_storage)
                {
                    if (_partitions == null)
                    {
                        // The list exists before the read so ReadPartitions can fill it. Once it
                        // is non-null, the table is not read again.
                        _partitions = new List<FlashRange>();
                        _storage.Read(FlashRange.GetPosition(PartitionsPage), true, ReadPartitions);
                    }
                    return _partitions;
                }
            }
        }

        /// <summary>
        /// The tune kept on the detector: the newest record of the tunes sector.
        /// </summary>
        public Tune Tune
        {
            get
            {
                lock (_storage)
                {
                    // Returns default, which is null for a class, when the sector holds no tune
                    // yet.
                    return _tunesSector.Value.ReadLast();
                }
            }
            set
            {
                lock (_storage)
                {
                    _tunesSector.Value.Write(value);
                }
            }
        }

        /// <summary>
        /// The stored marks, made (and kept) from the vacuum board's counters when there are none yet.
        /// </summary>
        private FlashCounters ReadMarks(VacuumCounters reference)
        {
            // On first use there is no record, so marks are made from the current counters, and
            // each elapsed time starts at zero. They are written at once so later queries measure
            // from the same point.
            var marks = _countersSector.Value.ReadLast();
            if (marks == null)
            {
                marks = new FlashCounters(reference)
                {
                    ForelinePumpOilAge = FlashCounters.Age,
                    VacuumFluidOfDiffusionPumpAge = FlashCounters.Age,
                    OilFreeForelinePumpAge = FlashCounters.Age,
                };
                _countersSector.Value.Write(marks);
            }
            return marks;
        }

        /// <summary>
        /// The counters as elapsed times against the vacuum board's counters; null when they can't be read.
        /// </summary>
        public FlashCounters QueryCounters(VacuumCounters reference)
        {
            if (reference == null) return null;
            try
            {
                lock (_storage)
                {
                    // Correct overwrites each field with an elapsed time, so it works on a copy.
                    // Example: a bearing mark of 100 h and reference.Pump of 150 h give 50 h of
                    // bearing use.
                    return ReadMarks(reference).MemberwiseClone().Correct(reference.Pump);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Starts again from zero each counter set to TimeSpan.MaxValue in counters.
        /// </summary>
        public bool ResetCounters(FlashCounters counters, VacuumCounters reference)
        {
            if (counters == null || reference == null) return false;
            try
            {
                lock (_storage)
                {
                    var marks = ReadMarks(reference).MemberwiseClone();
                    // TimeSpan.MaxValue in counters asks for a reset: that mark moves to the
                    // current value, so the elapsed time restarts at zero. Any other value keeps
                    // the stored mark.
                    Func<TimeSpan, TimeSpan, TimeSpan, TimeSpan> mark = (value, now, old) => value == TimeSpan.MaxValue ? now : old;
                    marks.TurboPumpOilCartridgeUse = mark(counters.TurboPumpOilCartridgeUse, reference.Pump, marks.TurboPumpOilCartridgeUse);
                    marks.TurboPumpBearingUse = mark(counters.TurboPumpBearingUse, reference.Pump, marks.TurboPumpBearingUse);
                    marks.ForelinePumpOilUse = mark(counters.ForelinePumpOilUse, reference.Pump, marks.ForelinePumpOilUse);
                    // Age counters reset to the process's Age value, not to a pump reading.
                    marks.ForelinePumpOilAge = mark(counters.ForelinePumpOilAge, FlashCounters.Age, marks.ForelinePumpOilAge);
                    marks.VacuumFluidOfDiffusionPumpAge = mark(counters.VacuumFluidOfDiffusionPumpAge, FlashCounters.Age, marks.VacuumFluidOfDiffusionPumpAge);
                    marks.OilFreeForelinePumpAge = mark(counters.OilFreeForelinePumpAge, FlashCounters.Age, marks.OilFreeForelinePumpAge);
                    // False when the counters sector has no free slot left.
                    return _countersSector.Value.Write(marks);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
        }

        public bool SetConfiguration(FlashConfiguration configuration, Func<VacuumCounters> queryCounters)
        {
            try
            {
                lock (_storage)
                {
                    // The board's counters are read inside the lock, so the marks made by
                    // ReadMarks and the new record come from one locked step.
                    var reference = queryCounters();
                    if (reference == null) return false;
                    var marks = ReadMarks(reference).MemberwiseClone();
                    // Only the configuration changes; every mark is copied unchanged into the new
                    // record.
                    marks.Configuration = configuration;
                    return _countersSector.Value.Write(marks);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
        }
    }
}
