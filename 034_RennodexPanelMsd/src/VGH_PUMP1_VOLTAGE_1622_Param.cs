using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP1_VOLTAGE_1622_Param" TwinCAT="VGH_PUMP1_VOLTAGE" Id="1622"/>
internal class VGH_PUMP1_VOLTAGE_1622_Param : CanNumberParam
{
    public VGH_PUMP1_VOLTAGE_1622_Param()
    {
        this.Name = "VGH_PUMP1_VOLTAGE_1622";
        this.Id = 1622;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "напряжение на насосе";
        this.TransferMode = TransferMode.Tx;
    }
}
