/*
 * Defines command parameter 201 with one flag, WriteSerial, on bit B0, whose getter and setter
 * closures read and write this parameter's Data.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class FCTRL_CMD_201_Param: CanFlagsParam1B
{
    public FCTRL_CMD_201_Param()
    {
        Name = "FCTRL_CMD_201";
        Id = 201u;
        Description = "Команды управления";
        TransferMode = TransferMode.Rx;

        Flags.Add(WriteSerial = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "WriteSerial", Description = "", Bit = Bits.B0 });
    }

        public CanFlag1B WriteSerial { get; }

}
