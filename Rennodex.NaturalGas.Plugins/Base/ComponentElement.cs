using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// A component as the calculations' dictionaries know it: name, synonyms, formula and the
    /// reference data they need.
    /// </summary>
    public interface IComponentElement
    {
        string Name { get; }
        string[] Synonyms { get; }
        string Formula { get; }
        double MolarMass { get; }
        double CompressFactor00 { get; }
        double CompressFactor15 { get; }
        double CompressFactor20 { get; }

        bool IsSame(IComponentElement other);
        bool IsSame(string name);
    }

    public class ComponentElement : IComponentElement
    {
        private readonly List<string> synonyms = new List<string>();

        public string Name { get; private set; }
        public string[] Synonyms { get { return synonyms.ToArray(); } }
        public string Formula { get; set; }
        public double MolarMass { get; protected set; }
        public double CompressFactor00 { get; private set; }
        public double CompressFactor15 { get; private set; }
        public double CompressFactor20 { get; private set; }
        /// <summary>
        /// Molar mass for OST 153-39.2-028 sums, g/mol.
        /// </summary>
        public double MolarMassOst { get { return MolarMass; } }
        /// <summary>
        /// Density at 20 °C and 101.325 kPa (ideal gas), kg/m³, for OST 153-39.2-028 sums.
        /// </summary>
        public double DensityOst { get { return MolarMass * 101.325 / (8.31451 * 293.15); } }
        /// <summary>
        /// A mercaptan (set by the sulfur-compound dictionaries).
        /// </summary>
        public bool IsMerkaptan { get; protected set; }
        /// <summary>
        /// A sulfur compound: its formula holds sulfur.
        /// </summary>
        public bool IsSera
        {
            get { return Formula != null && System.Text.RegularExpressions.Regex.IsMatch(Formula, "S(?![a-z])"); }
        }

        public ComponentElement(string name)
        {
            Name = name;
            MolarMass = double.NaN;
            CompressFactor00 = CompressFactor15 = CompressFactor20 = double.NaN;
        }

        public void AddSynonyms(params string[] names)
        {
            if (names != null) synonyms.AddRange(names);
        }

        /// <summary>
        /// Same name or synonym, case ignored.
        /// </summary>
        public bool IsSame(string name)
        {
            return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase)
                || synonyms.Any(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsSame(IComponentElement other)
        {
            return other != null && (IsSame(other.Name) || other.Synonyms.Any(IsSame));
        }

        /// <summary>
        /// Takes the reference data of the same component from another dictionary.
        /// </summary>
        public void UpdateComponentInfo(IComponentElement other)
        {
            foreach (string s in other.Synonyms)
                if (!IsSame(s)) synonyms.Add(s);
            if (!string.IsNullOrEmpty(other.Formula)) Formula = other.Formula;
            if (!double.IsNaN(other.MolarMass)) MolarMass = other.MolarMass;
            CompressFactor00 = other.CompressFactor00;
            CompressFactor15 = other.CompressFactor15;
            CompressFactor20 = other.CompressFactor20;
        }

        internal void SetReference(double molarMass, double z00, double z15, double z20)
        {
            MolarMass = molarMass;
            CompressFactor00 = z00;
            CompressFactor15 = z15;
            CompressFactor20 = z20;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
