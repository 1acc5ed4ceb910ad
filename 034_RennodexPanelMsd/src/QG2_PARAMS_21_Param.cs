/*
 * Sets up a two-byte flags parameter for reading and setting the unit's operating modes, with Id
 * 0x15 (21). Its TransferMode ORs Rx and TxOD together, so both are set.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_PARAMS_21_Param : CanFlagsParam2B
{
    public QG2_PARAMS_21_Param()
    {
        Name = "QG2_PARAMS_21";
        Id = 0x15;
        Description = "Чтение/задание режимов работы блока";
        TransferMode = TransferMode.Rx | TransferMode.TxOD;
        
        // Each flag pairs an on bit in the high byte with an off bit eight places lower. Polarity
        // uses B8 and B0, LVDS uses B9 and B1, and so on up to DC_on with B11 and B3.
        this.Flags.Add(Polarity = new CanFlag2B(() => Data, u => Data = u) { Name = "Polarity", Description = "", OnBit = Bits.B8, OffBit = Bits.B0 });this.Flags.Add(LVDS = new CanFlag2B(() => Data, u => Data = u) { Name = "LVDS", Description = "", OnBit = Bits.B9, OffBit = Bits.B1 });this.Flags.Add(HV_on = new CanFlag2B(() => Data, u => Data = u) { Name = "HV_on", Description = "", OnBit = Bits.B10, OffBit = Bits.B2 });this.Flags.Add(DC_on = new CanFlag2B(() => Data, u => Data = u) { Name = "DC_on", Description = "", OnBit = Bits.B11, OffBit = Bits.B3 });
    }
    public CanFlag2B Polarity { get; }
    public CanFlag2B LVDS { get; }
    public CanFlag2B HV_on { get; }
    public CanFlag2B DC_on { get; }
}
