/*
 * A component list that keeps each member's Analyse link in step with the chromatogram that owns
 * the list. Components are looked up by reference or by name.
 */
using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    using Ref = Reference.Ready;

    /// <summary>
    /// Список компонентов хроматограммы.
    /// </summary>
    public sealed class AnalyseComponentList12 : List<AnalyseComponent12>
	{
        /// <summary>
        /// This is the owner chromatogram, written onto every component that enters the list.
        /// </summary>
        private readonly Analyse12 _mAnalyse;

        public AnalyseComponentList12(Analyse12 analyse)
        {
            _mAnalyse = analyse;
        }

        public AnalyseComponentList12(Analyse12 analyse, IEnumerable<AnalyseComponent12> components)
            : base(components)
        {
            _mAnalyse = analyse;
            // Components passed in through the constructor are relinked here, because
            // base(components) does not go through the Add override.
            ForEach((c) => c.Analyse = _mAnalyse);
        }

        public AnalyseComponent12 Find(Reference reference)
        {
            return Find(c => c.Reference.Equals(reference));
        }

        public AnalyseComponent12 Find(string name)
        {
            // Names are compared through Reference.NamesEquals rather than plain string equality.
            return Find((c) => Reference.NamesEquals(name, c.Name));
        }

        /// <summary>
        /// The new Add hides List.Add, so the Analyse link is set only when the call is made
        /// through this type.
        /// </summary>
        new public void Add(AnalyseComponent12 comp)
        {
            base.Add(comp);
            comp.Analyse = _mAnalyse;
        }

        new public bool Remove(AnalyseComponent12 comp)
        {
            // The link is cleared before removal, even if the component turns out not to be in the
            // list.
            comp.Analyse = null;
            return base.Remove(comp);
        }
    }
}
