namespace Rennodex.Panel.ParamsHostInstrument
{
    /// <summary>
    /// Start channel the host instrument reports its stage changes on: the measurement, which is
    /// start channel 1, as the other instruments report it.
    /// </summary>
    internal static class StageType
    {
        public const int MEASURE = 1;
    }
}
