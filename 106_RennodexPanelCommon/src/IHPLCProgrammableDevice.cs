namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph module that runs a time program.
    /// </summary>
    public interface IHPLCProgrammableDevice
    {
    }
}
