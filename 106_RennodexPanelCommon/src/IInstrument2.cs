namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Gas chromatograph with several start channels that can be cooled and ignited.
    /// </summary>
    public interface IInstrument2 : IMultipleStartInstrument
    {
        void Cooling();
        void Ignition();
    }
}
