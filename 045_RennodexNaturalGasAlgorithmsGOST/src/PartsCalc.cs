using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Molar, volume and mass shares (percent) of the components of one analysis (GOST 31369):
    /// volume share x·Z / Σ x·Z, mass share x·M / Σ x·M, with Z and M of the reference data.
    /// </summary>
    public class PartsCalc
    {
        public class Component : ComponentBase
        {
            public double AmountMolar { get; private set; }
            public double AmountVolume { get; private set; }
            public double AmountMass { get; private set; }

            internal Component(AnalyseComponent c, double volume, double mass)
                : base(c.Name, c.Group)
            {
                AmountMolar = c.Concentration;
                AmountVolume = volume;
                AmountMass = mass;
            }
        }

        public List<Component> Components { get; private set; }

        public PartsCalc(Analyse analyse)
        {
            double sumMolar = 0, sumVolume = 0, sumMass = 0;
            foreach (AnalyseComponent c in analyse.Components)
            {
                sumMolar += c.Concentration;
                sumVolume += c.Concentration * c.Reference.CompressFactor;
                sumMass += c.Concentration * c.Reference.MolarMass;
            }
            Components = new List<Component>();
            foreach (AnalyseComponent c in analyse.Components)
            {
                Components.Add(new Component(c,
                    c.Concentration * c.Reference.CompressFactor / sumVolume * sumMolar,
                    c.Concentration * c.Reference.MolarMass / sumMass * sumMolar));
            }
        }
    }
}
