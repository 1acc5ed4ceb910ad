namespace Rennodex.Panel.MSD.Model.Mode
{
    /// <summary>
    /// Values carry meaning by number, so members must keep them.
    /// </summary>
    public enum ScanType
    {
        Q1 = 0,
        SIM_Q1 = 1,
        Q2 = 2,
        SIM_Q2 = 3,
        Product = 4,
        Precursor = 5,
        MRM = 6,
        Neutral_loss = 7,
        Neutral_gain = 8
    }
}
