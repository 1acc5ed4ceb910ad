using System.ComponentModel;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    /// <summary>
    /// Solid samples start the analysis at once; liquid (or gas) samples wait for the operator's
    /// injection. Stored as the integer value.
    /// </summary>
    [TypeConverter(typeof(Helpers.ResourceEnumConverter))]
    public enum PESampleType
    {
        Solid = 0,
        Liquid = 1,
    }
}
