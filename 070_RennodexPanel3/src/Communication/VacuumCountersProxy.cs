/*
 * Plain holder of vacuum counters as doubles. CountersBundle fills every field but Power with
 * total milliseconds.
 */
using Rennodex.Msd.Communication;

namespace Rennodex.Panel3.Communication
{
    public class VacuumCountersProxy
    {
        public double Power { get; set; }

        public double All { get; set; }

        public double Pump { get; set; }

        public double Mult { get; set; }

        public double Fil1 { get; set; }

        public double Fil2 { get; set; }

        public double Oil { get; set; }

        public double Ion { get; set; }
    }
}
