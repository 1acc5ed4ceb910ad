/*
 * Constructs number parameter 295, described as power control of the voltage sources, with empty
 * Formula and DestFormula strings instead of the "X" and "Y" of 293 and 294, and with Rx and TxOD
 * combined.
 */
namespace Rennodex.Panel.Msd
{
    class LSS_ON_HVM_295_Param : Rennodex.Panel.MSD.Model.CanNumberParam
    {
        public LSS_ON_HVM_295_Param()
        {
            this.Name = "LSS_ON_HVM_295";
            this.Id = 295;
            this.Formula = "";
            this.DestFormula = "";
            this.Description= "Управление питанием источников напряжения";
            this.TransferMode= Rennodex.Panel.MSD.Model.TransferMode.Rx|Rennodex.Panel.MSD.Model.TransferMode.TxOD;
        }
    }
}
