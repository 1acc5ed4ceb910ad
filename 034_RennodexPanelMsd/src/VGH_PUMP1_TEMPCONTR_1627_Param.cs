using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_TEMPCONTR_1627_Param" TwinCAT="VGH_PUMP1_TEMPCONTR" Id="1627"/>
internal class VGH_PUMP1_TEMPCONTR_1627_Param : CanNumberParam
{
    public VGH_PUMP1_TEMPCONTR_1627_Param()
    {
        this.Name = "VGH_PUMP1_TEMPCONTR_1627";
        this.Id = 1627;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "температура контроллера насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
