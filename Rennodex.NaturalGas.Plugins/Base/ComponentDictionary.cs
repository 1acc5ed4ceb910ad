using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// Components by name (case ignored); lookups also match synonyms and give null when absent.
    /// Load fills it from a reference-data set.
    /// </summary>
    public class ComponentDictionary : Dictionary<string, IComponentElement>
    {
        public ComponentDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new IComponentElement this[string name]
        {
            get
            {
                IComponentElement element;
                if (name != null && TryGetValue(name, out element)) return element;
                return name == null ? null : Values.FirstOrDefault(e => e.IsSame(name));
            }
            set { base[value.Name] = value; }
        }

        public IComponentElement this[IComponentElement search]
        {
            get { return Values.FirstOrDefault(e => e.IsSame(search)); }
            set { base[value.Name] = value; }
        }

        /// <summary>
        /// The element of that name or synonym, or null.
        /// </summary>
        public IComponentElement Find(string name)
        {
            return this[name];
        }

        /// <summary>
        /// Adds the element; an element of the same name is kept unless replace.
        /// </summary>
        public void AddElement(IComponentElement element, bool replace = true)
        {
            if (replace || !ContainsKey(element.Name))
                base[element.Name] = element;
        }

        /// <summary>
        /// Gives the reference data of element to the same component here; false when there is none.
        /// </summary>
        public bool Update(IComponentElement element)
        {
            var own = this[element] as ComponentElement;
            if (own == null) return false;
            own.UpdateComponentInfo(element);
            return true;
        }

        public void Load(string referenceSetPath)
        {
            bool oldVersion;
            Load(ReferenceTable.Load(referenceSetPath, out oldVersion));
        }

        /// <summary>
        /// One element per row of the reference table: name, aliases as synonyms (the first alias
        /// written as a chemical formula is the formula), molar mass and compressibility factors.
        /// </summary>
        public void Load(ReferenceTable table)
        {
            foreach (ReferenceTableItem item in table)
            {
                var element = new ComponentElement(item.Name);
                element.AddSynonyms(item.Aliases.ToArray());
                element.Formula = item.Aliases.FirstOrDefault(a => Regex.IsMatch(a, "^([A-Z][a-z]?[0-9]*)+$"));
                element.SetReference(item.MolarMass, item.CompressFactor00, item.CompressFactor15, item.CompressFactor20);
                AddElement(element);
            }
        }
    }
}
