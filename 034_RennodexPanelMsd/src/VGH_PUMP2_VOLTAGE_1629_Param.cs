using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

//<Name Full="VGH_PUMP2_VOLTAGE_1629_Param" TwinCAT="VGH_PUMP2_VOLTAGE" Id="1629"/>
internal class VGH_PUMP2_VOLTAGE_1629_Param : CanNumberParam
{
    public VGH_PUMP2_VOLTAGE_1629_Param()
    {
        this.Name = "VGH_PUMP2_VOLTAGE_1629";
        this.Id = 1629;
        this.Formula = "X/100";
        this.DestFormula = "";
        this.Description = "напряжение на насосе";
        this.TransferMode = TransferMode.Tx;
    }
}
