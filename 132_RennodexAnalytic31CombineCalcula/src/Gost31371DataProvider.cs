namespace Rennodex.Analytic31.Combine.Calculations
{
    using System.Collections.Generic;

    using Rennodex.Analytic31.Combine.Base;
    using Rennodex.ReportHelper;

    /// <summary>
    /// Данные: создержащие информацию заставку отчёта
    /// </summary>
    public partial class Gost31371DataProvider
    {
        /// <summary>
        /// Gets or sets все пики для отчета
        /// </summary>
        public List<PeakWrapper> AllPeaks { get; set; }

        /// <summary>
        /// Gets or sets the all calibrated peaks.
        /// </summary>
        public List<PeakWrapper> AllCalibratedPeaks { get; set; }

        /// <summary>
        /// Gets or sets the all control peaks.
        /// </summary>
        public List<PeakWrapper> AllControlPeaks { get; set; }

        /// <summary>
        /// Gets or sets the all check linearity peaks.
        /// </summary>
        public List<PeakWrapper> AllCheckLinearityPeaks { get; set; }

        /// <summary>
        ///  Gets or sets список пиков в результатах
        /// </summary>
        public List<PeakWrapper> AllPeaksToResult { get; set; }

        /// <summary>
        /// Gets or sets PeaksUnacceptable.
        /// </summary>
        public List<string> PeaksUnacceptable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether isCalcMethodAuto.
        /// </summary>
        public bool IsCalcMethodAuto { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether (IsMethaneByDifference) метан определен по разности.
        /// </summary>
        public bool IsMethaneByDifference { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether (IsWarnExist) есть предупреждения.
        /// </summary>
        public bool IsWarnExist { get; set; }

        /// <summary>
        /// Gets or sets the main peak name (главный компонент).
        /// </summary>
        public string MainPeakName { get; set; }

        /// <summary>
        /// Gets or sets метод расчета А/Б
        /// </summary>
        public Gost31371Method Method { get; set; }

        /// <summary>
        /// Gets or sets ConcUncertC6.
        /// </summary>
        public DeltaValueRounded ConcUncertC6 { get; set; }

        /// <summary>
        /// Gets or sets ConcUncertC6AndHigher.
        /// </summary>
        public DeltaValueRounded ConcUncertC6AndHigher { get; set; }

        /// <summary>
        /// Gets or sets Округление.
        /// </summary>
        public string Round { get; set; }

        /// <summary>
        /// Gets or sets отдельные названия в группах.
        /// </summary>
        public List<Gost31371IndividualNamesInGroup> IndividualNamesInGroups { get; set; }

        /// <summary>
        /// Compares by ordinal, case-sensitive string equality, so a name differing only in letter
        /// case or surrounding spaces is not treated as the main peak.
        /// </summary>
        public bool IsMainPeak(string name)
        {
            // When both the argument and MainPeakName are null this returns true, and a null
            // argument never matches a set name.
            return name == MainPeakName;
        }
    }
}
