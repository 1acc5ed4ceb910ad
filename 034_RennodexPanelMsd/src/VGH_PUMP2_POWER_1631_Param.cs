using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP2_POWER_1631_Param" TwinCAT="VGH_PUMP2_POWER" Id="1631"/>
internal class VGH_PUMP2_POWER_1631_Param : CanNumberParam
{
    public VGH_PUMP2_POWER_1631_Param()
    {
        this.Name = "VGH_PUMP2_POWER_1631";
        this.Id = 1631;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "мощность насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
