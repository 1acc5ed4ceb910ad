/*
 * Keeps a closed interval of comparable values: SetRange puts the two bounds in order, and
 * ValueInRange counts both ends as inside.
 */
using System;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// A closed range; the bounds may be given in either order.
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        public T MinValue { get; private set; }
        public T MaxValue { get; private set; }

        /// <summary>
        /// The bounds stay default(T) until SetRange runs.
        /// </summary>
        public Range()
        {
        }

        public Range(T first, T second)
        {
            SetRange(first, second);
        }

        public void SetRange(T first, T second)
        {
            // Swapped input is reordered: (5, 2) gives MinValue 2 and MaxValue 5.
            bool ordered = first.CompareTo(second) <= 0;
            MinValue = ordered ? first : second;
            MaxValue = ordered ? second : first;
        }

        public bool ValueInRange(T value)
        {
            return value.CompareTo(MinValue) >= 0 && value.CompareTo(MaxValue) <= 0;
        }
    }
}
