/*
 * Groups the components of one chromatogram with its injection information, and a list of such
 * chromatograms can be cloned, have component groups merged, or be averaged into one chromatogram.
 * Each component is linked back to its chromatogram through the component list. The list does its
 * work through AnalyseOperations12 and AnalyseComponentMatrix12.
 */
using System.Collections.Generic;
using Rennodex.Auxiliary.Collections;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Хроматограмма по методике ISO 6974.
    /// </summary>
    public sealed class Analyse12
    {
        /// <summary>
        /// Общие параметры измерения.
        /// </summary>
        public InjectionInfo Injection { get; private set; }

        /// <summary>
        /// Компоненты хроматограммы.
        /// </summary>
        public AnalyseComponentList12 Components { get; private set; }

        public Analyse12(InjectionInfo injection)
        {
            Injection = injection;
            // The list holds this chromatogram so that components added later get their Analyse
            // link set to it.
            Components = new AnalyseComponentList12(this);
        }

        public Analyse12(InjectionInfo injection, IEnumerable<AnalyseComponent12> components)
        {
            Injection = injection;
            // The list constructor points each given component at this chromatogram.
            Components = new AnalyseComponentList12(this, components);
        }

        public Analyse12 Clone()
        {
            // Components are cloned one by one, but the new chromatogram shares the same
            // InjectionInfo object as this one.
            return new Analyse12(Injection, Components.ConvertAll(c => c.Clone()));
        }

        public override string ToString()
        {
            return Injection != null ? Injection.ToString() : "Analyse";
        }
    }

    /// <summary>
	/// Список хроматограмм ISO 6974.
	/// </summary>
	public sealed class AnalyseList12 : List<Analyse12>
	{
        public AnalyseList12() { }

        public AnalyseList12(IEnumerable<Analyse12> analyses) : base(analyses) { }

        public AnalyseList12 Clone()
        {
            return new AnalyseList12(ConvertAll(a => a.Clone()));
        }

        public void MergeComponentGroups()
        {
            // Each chromatogram is changed in place, and its grouped components are replaced by
            // their sums.
            ForEach(a => AnalyseOperations12.MergeComponentGroups(a));
        }

        public Analyse12 ToMiddleAnalyse()
        {
            // Components are matched across runs by name. Any component missing from one run
            // throws before averaging starts.
            return new AnalyseComponentMatrix12(this).ToMiddleAnalyse();
        }
    }
}
