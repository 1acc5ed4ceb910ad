using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_POWER_1624_Param" TwinCAT="VGH_PUMP1_POWER" Id="1624"/>
internal class VGH_PUMP1_POWER_1624_Param : CanNumberParam
{
    public VGH_PUMP1_POWER_1624_Param()
    {
        this.Name = "VGH_PUMP1_POWER_1624";
        this.Id = 1624;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "мощность насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
