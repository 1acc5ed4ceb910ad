using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_CURRENT_1623_Param" TwinCAT="VGH_PUMP1_CURRENT" Id="1623"/>
internal class VGH_PUMP1_CURRENT_1623_Param : CanNumberParam
{
    public VGH_PUMP1_CURRENT_1623_Param()
    {
        this.Name = "VGH_PUMP1_CURRENT_1623";
        this.Id = 1623;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "ток насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
