namespace Rennodex.Panel.Periphery.Common
{
    /// <summary>
    /// A sample of the sample table.
    /// </summary>
    public interface ISampleInfo
    {
    }
}
