namespace Rennodex.Panel.Common
{
    /// <summary>
    /// A liquid chromatograph module that can be stopped at once (Halt) or put to stand-by (Sleep).
    /// </summary>
    public interface IHPLCSleepModeSupport
    {
        void Halt();
        void Sleep();
    }
}
