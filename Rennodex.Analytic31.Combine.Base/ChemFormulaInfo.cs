using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>A gross chemical formula ("C4H10", "CO2") and the atom counts read from it.</summary>
    public class ChemFormulaInfo
    {
        /// <summary>Standard atomic weights, g/mol, of the elements natural-gas components are made of.</summary>
        private static readonly Dictionary<string, double> AtomicWeights = new Dictionary<string, double>
        {
            { "H", 1.00794 }, { "He", 4.002602 }, { "C", 12.0107 }, { "N", 14.0067 }, { "O", 15.9994 },
            { "Ne", 20.1797 }, { "S", 32.065 }, { "Ar", 39.948 }
        };

        private readonly Dictionary<string, int> _atoms = new Dictionary<string, int>();

        public ChemFormulaInfo(string formula)
        {
            Formula = formula;
            if (string.IsNullOrEmpty(formula)) return;
            foreach (Match m in Regex.Matches(formula, @"([A-Z][a-z]?)(\d*)"))
            {
                var atom = m.Groups[1].Value;
                var count = m.Groups[2].Value.Length == 0 ? 1 : int.Parse(m.Groups[2].Value);
                int old;
                _atoms.TryGetValue(atom, out old);
                _atoms[atom] = old + count;
            }
        }

        public string Formula { get; private set; }

        /// <summary>Only carbon and hydrogen, with at least one carbon.</summary>
        public bool IsHydrocarbon
        {
            get { return AtomCount("C") > 0 && AtomCount("H") > 0 && _atoms.Keys.All(a => a == "C" || a == "H"); }
        }

        /// <summary>Molar mass from the standard atomic weights, g/mol; NaN for an element not listed.</summary>
        public double MolarMass
        {
            get
            {
                double sum = 0;
                foreach (var atom in _atoms)
                {
                    double weight;
                    if (!AtomicWeights.TryGetValue(atom.Key, out weight)) return double.NaN;
                    sum += weight * atom.Value;
                }
                return sum;
            }
        }

        public int AtomCount(string atom)
        {
            int count;
            return _atoms.TryGetValue(atom, out count) ? count : 0;
        }

        public override string ToString()
        {
            return Formula;
        }
    }
}
