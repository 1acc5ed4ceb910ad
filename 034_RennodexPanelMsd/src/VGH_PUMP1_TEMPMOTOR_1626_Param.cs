using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_TEMPMOTOR_1626_Param" TwinCAT="VGH_PUMP1_TEMPMOTOR" Id="1626"/>
internal class VGH_PUMP1_TEMPMOTOR_1626_Param : CanNumberParam
{
    public VGH_PUMP1_TEMPMOTOR_1626_Param()
    {
        this.Name = "VGH_PUMP1_TEMPMOTOR_1626";
        this.Id = 1626;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "температура двигателя насоса";
        this.TransferMode = TransferMode.Tx;
    }
}
