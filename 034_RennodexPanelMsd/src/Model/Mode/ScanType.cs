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
        Neutral_gain = 8,
        /// <summary>
        /// Satellite ions of the third quadrupole alone, and those not matched to a parent.
        /// </summary>
        Q3SatelliteOnly = 9,
        Q3SatelliteUnmatched = 10,

        /// <summary>
        /// The names the method text and the channel names give the same kinds.
        /// </summary>
        MS1Scan = Q1,
        MS1SIM = SIM_Q1,
        MS2Scan = Q2,
        MS2SIM = SIM_Q2,
        MS1Product = Product,
        MS2Precursor = Precursor,
        ConstantMSMS = MRM,
        NeutralLoss = Neutral_loss,
        NeutralGain = Neutral_gain,
        FullScan = Q1,
        SimScan = SIM_Q1,
        Q3Scan = Q2,
        SIM_Q3Scan = SIM_Q2,
        ProductIon = Product,
        PrecursorIon = Precursor,
    }
}
