/*
 * Constructs number parameter 293 by setting its name, id, the "X" and "Y" formula strings, a
 * description and a transfer mode that combines Rx and TxOD with a bitwise OR.
 */
namespace Rennodex.Panel.Msd
{
    class LSS_DAC_HV2_293_Param : Rennodex.Panel.MSD.Model.CanNumberParam
    {
        public LSS_DAC_HV2_293_Param()
        {
            this.Name = "LSS_DAC_HV2_293";
            this.Id = 293;
            this.Formula = "X";
            this.DestFormula = "Y";
            this.Description= "MX8 PLUS (для жидкостного)";
            this.TransferMode= Rennodex.Panel.MSD.Model.TransferMode.Rx|Rennodex.Panel.MSD.Model.TransferMode.TxOD;
        }
    }
}
