/*
 * Constructs number parameter 294 the same way as 293, apart from name and id: the same formula
 * strings, the same description text and the same Rx plus TxOD transfer mode.
 */
namespace Rennodex.Panel.Msd
{
    class LSS_DAC_HV3_294_Param : Rennodex.Panel.MSD.Model.CanNumberParam
    {
        public LSS_DAC_HV3_294_Param()
        {
            this.Name = "LSS_DAC_HV3_294";
            this.Id = 294;
            this.Formula = "X";
            this.DestFormula = "Y";
            this.Description= "MX8 PLUS (для жидкостного)";
            this.TransferMode= Rennodex.Panel.MSD.Model.TransferMode.Rx|Rennodex.Panel.MSD.Model.TransferMode.TxOD;
        }
    }
}
