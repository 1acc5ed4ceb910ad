/*
 * Describes parameter 107, a set of temperature diagnostic flags, as a CanFlagsParam1B with six
 * flags on bits B0 through B5. Each flag reads and writes this instance's Data through lambdas.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

// Ошибка измерения температуры
internal class VGH_TEMP_DIAG_ERR_107_Param : CanFlagsParam1B
{
    public VGH_TEMP_DIAG_ERR_107_Param()
    {
        Name = "VGH_TEMP_DIAG_ERR_107";
        Id = 107;
        Description = "предупреждения температурам";
        TransferMode = TransferMode.TxOD;

        // P1 and P2 each take a motor bit and then a controller bit, so each P2 flag sits two bits
        // above its P1 counterpart.
        Flags.Add(P1_Motor = new CanFlag1B(() => Data, u => Data = u) { Name = "P1_Motor", Description = "", Bit = Bits.B0 });
        Flags.Add(P1_Contr = new CanFlag1B(() => Data, u => Data = u) { Name = "P1_Contr", Description = "", Bit = Bits.B1 });
        Flags.Add(P2_Motor = new CanFlag1B(() => Data, u => Data = u) { Name = "P2_Motor", Description = "", Bit = Bits.B2 });
        Flags.Add(P2_Contr = new CanFlag1B(() => Data, u => Data = u) { Name = "P2_Contr", Description = "", Bit = Bits.B3 });
        Flags.Add(PS_Temp = new CanFlag1B(() => Data, u => Data = u) { Name = "PS_Temp", Description = "", Bit = Bits.B4 });
        Flags.Add(VGH_Board = new CanFlag1B(() => Data, u => Data = u) { Name = "VGH_Board", Description = "", Bit = Bits.B5 });
    }

    #region MSD Flags

    /// <summary>
    /// These are the same instances that the constructor adds to Flags.
    /// </summary>
    public CanFlag1B P1_Motor { get; }
    public CanFlag1B P1_Contr { get; }
    public CanFlag1B P2_Motor { get; }
    public CanFlag1B P2_Contr { get; }
    public CanFlag1B PS_Temp { get; }
    public CanFlag1B VGH_Board { get; }
    
    #endregion
}
