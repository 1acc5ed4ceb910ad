/*
 * Describes one sulfur-bearing component with three parts: a main concentration range, a linear
 * formula for the allowed undefines value, and a list of sub-ranges that each carry a maximum
 * allowed value. The setup methods return the instance so that calls can be chained. The range,
 * sub-ranges and coefficients must be set before Undefines, ValueInRange15 or MaxUndefines can
 * give meaningful answers. A query outside the ranges returns NaN or false.
 */
using System.Collections.Generic;
using Rennodex.NaturalGas.Plugins.Base;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class GOST_P53367Component : ComponentElement
    {
        #region Fields

        /// <summary>
        /// Intercept and slope of the Undefines formula. Both stay 0 until SetUndefinesFormulaCoeff
        /// is called.
        /// </summary>
        private double _firstValue;
        private double _secondValue;

        /// <summary>
        /// Sub-ranges, checked in the order they were added.
        /// </summary>
        readonly List<RangeWithValue> _ranges = new List<RangeWithValue>();

        #endregion Fields
        #region Properties

        public Range<double> ConcentracionRange { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The last two arguments go to the base SetRange in the order they are received.
        /// </summary>
        public void AddToUndefinedRanges(double maxAllowed, double maxValue, double minValue)
        {
            var item = new RangeWithValue();
            item.SetRange(maxAllowed, maxValue, minValue);
            _ranges.Add(item);
        }

        public GOST_P53367Component SetUndefinesFormulaCoeff(double firstValue, double secondValue)
        {
            _firstValue = firstValue;
            _secondValue = secondValue;
            return this;
        }

        public GOST_P53367Component SetMolarMass(double value)
        {
            MolarMass = value;
            return this;
        }

        /// <summary>
        /// Linear in concentration. With coefficients 30 and 0.2, a concentration of 10 gives 30 -
        /// 0.2*10 = 28. Any value outside ConcentracionRange gives NaN.
        /// </summary>
        public double Undefines(double concentration)
        {
            if (ConcentracionRange.ValueInRange(concentration))
                return _firstValue - _secondValue * concentration;
            return double.NaN;
        }

        /// <summary>
        /// True when any sub-range contains the value. With no sub-ranges added, the result is
        /// always false.
        /// </summary>
        public bool ValueInRangeA1(double concentration)
        {
            foreach (var value in _ranges)
            {
                if (value.ValueInRange(concentration))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// True only when the value is inside the main range and outside every sub-range.
        /// </summary>
        public bool ValueInRange15(double concentration)
        {
            return ConcentracionRange.ValueInRange(concentration) && !ValueInRangeA1(concentration);
        }

        /// <summary>
        /// The first matching sub-range wins, so a value held by two sub-ranges gets the limit of
        /// the one added earlier. Returns NaN when no sub-range matches.
        /// </summary>
        public double MaxUndefines(double concentration)
        {
            foreach (var value in _ranges)
            {
                if (value.ValueInRange(concentration))
                    return value.MaxAllowedValue;
            }
            return double.NaN;
        }

        #endregion Methods
        /// <summary>
        /// Creates the range object that callers fill in later, and defaults IsMerkaptan to true.
        /// </summary>
        public GOST_P53367Component(string componentName) : base(componentName)
        {
            ConcentracionRange = new Range<double>();
            IsMerkaptan = true;
        }

        /// <summary>
        /// Returns void rather than the instance, so it can only be the last call in a setup chain.
        /// </summary>
        public void SetIsMerkaptan(bool value)
        {
            IsMerkaptan = value;
        }

        #region Inner Classes
        /// <summary>
        /// A sub-range paired with the maximum value allowed inside it.
        /// </summary>
        class RangeWithValue:Range<double>
        {
            public double MaxAllowedValue { get; private set; }
            
            public void SetRange(double maxAllowed, double maxValue, double minValue)
            {
                MaxAllowedValue = maxAllowed;
                SetRange(maxValue, minValue);
            }
        }
        #endregion

    } 
}
