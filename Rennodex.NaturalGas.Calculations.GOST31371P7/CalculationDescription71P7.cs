using System;
using System.Drawing;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7
{
    /// <summary>
    /// Description of a GOST 31371.7-family calculation, with the least and the most injections it
    /// may be set up on.
    /// </summary>
    public class CalculationDescription71P7 : CalculationDescription
    {
        public int MinCount { get; private set; }
        public int MaxCount { get; private set; }
        public bool Extended { get; private set; }

        public CalculationDescription71P7(string name, string shortName, string token, Image icon, int order, int count,
            Predicate<Injection> filter, Type optionsType, Type presenterType, int minCount, int maxCount, bool extended)
            : base(name, shortName, token, icon, order, count, filter, optionsType, presenterType)
        {
            MinCount = minCount;
            MaxCount = maxCount;
            Extended = extended;
        }
    }
}
