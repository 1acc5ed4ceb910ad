/*
 * Numeric CAN parameter that turns its raw Data word into a value with an optional arithmetic
 * formula, and back again with a destination formula. Both formulas are evaluated by
 * DataTable.Compute.
 */
using System.Data;
using System.Globalization;
using Rennodex.Panel.Common.Helpers;
using NotifyPropertyChanged = Rennodex.Panel.Common.Helpers.NotifyPropertyChanged;

namespace Rennodex.Panel.MSD.Model
{
    public class CanNumberParam : CanParam
    {
        public static string ValuePropertyName = "Value";
        public static string FormulaPropertyName = "Formula";
        public static string DestFormulaPropertyName = "DestFormula";

        private readonly DataTable _dt = new DataTable();

        protected override void DataChanged(uint data)
        {
            RaisePropertyChanged(ValuePropertyName);
        }

        private object CalcValue(double source, string formula)
        {
            // A null or empty formula passes the number through unchanged, as a double.
            if (string.IsNullOrEmpty(formula))
            {
                return source;
            }

            // Every X and Y character is replaced by the number in invariant culture; for example,
            // X*0.1 with 250 evaluates 250*0.1 and gives 25.
            return System.Convert.ToDouble(_dt.Compute(formula
                .Replace("X", source.ToString(CultureInfo.InvariantCulture))
                .Replace("Y", source.ToString(CultureInfo.InvariantCulture)), ""));
        }

        public object Value
        {
            get => CalcValue((int)Data, Formula);
            set
            {
                // The incoming value must be a boxed double, or the unboxing cast throws. Convert
                // rounds half to even and throws when the result rounds below zero; for example,
                // with no DestFormula, 2.5 stores 2.
                Data = (uint)System.Convert.ChangeType(CalcValue((double) value, DestFormula), typeof(uint));
                RaisePropertyChanged(ValuePropertyName);
            }
        }

        private string _formula;
        public string Formula
        {
            get => _formula;
            set => SetProperty(ref _formula, value, FormulaPropertyName);
        }

        private string _destFormula;
        public string DestFormula
        {
            get => _destFormula;
            set => SetProperty(ref _destFormula, value, DestFormulaPropertyName);
        }
    }
}
