namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Value 0 is reserved for an unknown type.
    /// </summary>
    public enum MSDType
    {
        Unknown = 0,
        SingleGC = 1,
        SingleLC = 2,
        TripleGC = 3,
        TripleLC = 4
    }
}
