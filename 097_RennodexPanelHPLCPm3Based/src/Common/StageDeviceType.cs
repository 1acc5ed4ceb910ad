namespace Rennodex.Panel.HPLC.Pm3Based.Common
{
    /// <summary>
    /// Start channel whose stage an instrument reports.
    /// </summary>
    public enum StageDeviceType
    {
        InstrumentStage = 1
    }
}
