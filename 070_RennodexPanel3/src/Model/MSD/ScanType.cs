/*
 * Scan types: Q1, SIM on Q1, product, precursor, MRM, neutral loss and neutral gain.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum ScanType
    {
        Q1,
        SIM_Q1,
        Product,
        Precursor,
        MRM,
        Neutral_loss,
        Neutral_gain,
    }
}
