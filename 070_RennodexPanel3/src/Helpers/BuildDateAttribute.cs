/*
 * An assembly-level attribute that parses a 14-digit yyyyMMddHHmmss string with the invariant
 * culture; any other format throws FormatException when the attribute is constructed.
 */
using System.Globalization;

namespace Rennodex.Panel3.Helpers
{
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class BuildDateAttribute : Attribute

    {
        public BuildDateAttribute(string value)
        {
            DateTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public DateTime DateTime { get; }
    }
}
