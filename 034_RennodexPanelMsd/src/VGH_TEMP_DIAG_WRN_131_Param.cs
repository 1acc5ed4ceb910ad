/*
 * Defines parameter 131, the only one here with TransferMode TxOD, as six temperature-warning
 * flags on bits B0 to B5 of one shared Data value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class VGH_TEMP_DIAG_WRN_131_Param: CanFlagsParam1B
{
    public VGH_TEMP_DIAG_WRN_131_Param()
    {
        Name = "VGH_TEMP_DIAG_WRN_131";
        Id = 131u;
        Description = "предупреждения температурам";
        TransferMode = TransferMode.TxOD;

        // Each flag's getter and setter close over this, so all six read and write the same Data;
        // bits B6 and B7 get no flag here.
        Flags.Add(P1_Motor = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "P1_Motor", Description = "", Bit = Bits.B0 });
        Flags.Add(P1_Contr = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "P1_Contr", Description = "", Bit = Bits.B1 });
        Flags.Add(P2_Motor = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "P2_Motor", Description = "", Bit = Bits.B2 });
        Flags.Add(P2_Contr = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "P2_Contr", Description = "", Bit = Bits.B3 });
        Flags.Add(PS_Temp = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "PS_Temp", Description = "", Bit = Bits.B4 });
        Flags.Add(VGH_Board = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "VGH_Board", Description = "", Bit = Bits.B5 });
    }

        /// <summary>
        /// These get-only properties are assigned inside the Flags.Add calls above, so each one
        /// refers to the same instance that is held in Flags.
        /// </summary>
        public CanFlag1B P1_Motor { get; }
        public CanFlag1B P1_Contr { get; }
        public CanFlag1B P2_Motor { get; }
        public CanFlag1B P2_Contr { get; }
        public CanFlag1B PS_Temp { get; }
        public CanFlag1B VGH_Board { get; }

}
