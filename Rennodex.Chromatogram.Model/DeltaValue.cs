/*
 * Holds a number with its absolute uncertainty. Multiplying or dividing by a plain factor scales
 * both parts, using the factor's magnitude for Delta, so a negative factor flips the value's sign
 * but not the delta's.
 */
using System;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>
    /// A value with its absolute uncertainty (delta).
    /// </summary>
    [Serializable]
    public class DeltaValue
    {
        public double Value { get; set; }
        public double Delta { get; set; }

        public DeltaValue()
        {
        }

        public DeltaValue(double value, double delta = 0)
        {
            Value = value;
            Delta = delta;
        }

        /// <summary>
        /// Lets a plain double stand where a DeltaValue is expected, with zero uncertainty: 2.5
        /// becomes 2.5 with Delta 0.
        /// </summary>
        public static implicit operator DeltaValue(double value)
        {
            return new DeltaValue(value);
        }

        /// <summary>Scales value and delta together.</summary>
        public static DeltaValue operator *(DeltaValue a, double b)
        {
            // Example: (3 ± 0.2) * -2 gives -6 ± 0.4.
            return new DeltaValue(a.Value * b, a.Delta * Math.Abs(b));
        }

        public static DeltaValue operator /(DeltaValue a, double b)
        {
            return new DeltaValue(a.Value / b, a.Delta / Math.Abs(b));
        }

        public DeltaValue Clone()
        {
            return new DeltaValue(Value, Delta);
        }

        public override string ToString()
        {
            // With zero delta only the value is printed, e.g. "4".
            return Delta == 0 ? Value.ToString() : string.Format("{0} ± {1}", Value, Delta);
        }
    }
}
