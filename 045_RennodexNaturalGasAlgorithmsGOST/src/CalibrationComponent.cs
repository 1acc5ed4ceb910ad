/*
 * Adds a passport uncertainty and the digit counts for concentration and uncertainty to a
 * component that has a concentration.
 */
namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class CalibrationComponent : BasicComponent
    {
        public double PassportUncertainty { get; set; }

        public short PassportUncertaintyDigits { get; set; }

        public short ConcentrationDigits { get; set; }

        public CalibrationComponent(string name, string group,
            double amount, double uncertainty)
            : base(name, group, amount)
        {
            PassportUncertainty = uncertainty;
                // неопределенность концентрации до знаков не задается
            PassportUncertaintyDigits = -1;
            // ConcentrationDigits also gets -1 here. Only the six-argument constructor takes both
            // digit counts from the caller.
            ConcentrationDigits = -1;
        }

        /// <summary>
        /// The digit counts are stored as given, with no range check.
        /// </summary>
        public CalibrationComponent(string name, string group, double amount, short amountDigits,
            double uncertainty, short uncertaintyDigits)
            : base(name, group, amount)
        {
            PassportUncertainty = uncertainty;
            PassportUncertaintyDigits = uncertaintyDigits;
            ConcentrationDigits = amountDigits;
        }
    }
}
