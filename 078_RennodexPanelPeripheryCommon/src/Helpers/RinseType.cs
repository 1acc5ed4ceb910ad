namespace Rennodex.Panel.Periphery.Common.Helpers
{
    /// <summary>
    /// How the autosampler syringe is rinsed between injections.
    /// </summary>
    public enum RinseType
    {
        FromAbove,
        FromVials
    }
}
