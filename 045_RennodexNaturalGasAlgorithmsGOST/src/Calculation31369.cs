using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// GOST 31369 (ISO 6976) calculation over analyses in mole percent: each analysis normalised to
    /// 100 %, the mean composition, its physical properties and shares, their convergence over the
    /// analyses (two or more) and their uncertainty.
    /// </summary>
    public class Calculation31369
    {
        private readonly bool calculateUncertainty;
        private readonly AnalyseList amounts;

        public CalculationOptions Options { get; private set; }
        public Analyse AmountsMiddle { get; private set; }
        public GasProperties GasProps { get; private set; }
        public PartsCalc GasParts { get; private set; }
        /// <summary>
        /// Null for a single analysis.
        /// </summary>
        public GasConvergence Convergence { get; private set; }
        /// <summary>
        /// Null unless asked for.
        /// </summary>
        public Calculation31369Uncert UncertaintyCalc { get; private set; }
        public List<string> Warnings { get; private set; }

        public Calculation31369(bool calculateUncertainty, CalculationOptions options, AnalyseList amounts)
        {
            this.calculateUncertainty = calculateUncertainty;
            this.amounts = amounts.Clone();
            Options = options;
            Warnings = new List<string>();
        }

        public void Calculate()
        {
            Reference.ChangeConditions(Options);
            if (Options.DoGroupSummation)
                amounts.MergeComponentGroups();
            // Methane found by difference is added to the raw analyses too: the uncertainty
            // calculation looks every normalised component up in the raw mean.
            foreach (Analyse analyse in amounts)
            {
                AnalyseOperations.ConvertToMolarPartsInPercent(analyse, Options.AmountPartType, Options.AmountPartUnits);
                AnalyseOperations.EnsureMethanPresent(analyse, PartUnits.Percent);
            }

            AnalyseList normal = amounts.Clone();
            foreach (Analyse analyse in normal)
                AnalyseOperations.Normalize(analyse, 100);

            AmountsMiddle = normal.ToMiddleAnalyse();
            GasProps = new GasProperties(AmountsMiddle);
            GasParts = new PartsCalc(AmountsMiddle);
            if (normal.Count > 1)
                Convergence = GasConvergence.Calculate(normal);
            if (calculateUncertainty)
                UncertaintyCalc = new Calculation31369Uncert(GasProps, amounts.ToMiddleAnalyse(), AmountsMiddle, Options);
        }
    }
}
