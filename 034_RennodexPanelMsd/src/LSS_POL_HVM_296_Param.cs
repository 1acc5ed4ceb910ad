/*
 * Constructs number parameter 296, described as polarity control of the voltage sources, beside
 * the power control of 295, with empty formula strings and the Rx plus TxOD transfer mode.
 */
namespace Rennodex.Panel.Msd
{
    class LSS_POL_HVM_296_Param : Rennodex.Panel.MSD.Model.CanNumberParam
    {
        public LSS_POL_HVM_296_Param()
        {
            this.Name = "LSS_POL_HVM_296";
            this.Id = 296;
            this.Formula = "";
            this.DestFormula = "";
            this.Description= "Управление полярностью источников напряжения";
            this.TransferMode= Rennodex.Panel.MSD.Model.TransferMode.Rx|Rennodex.Panel.MSD.Model.TransferMode.TxOD;
        }
    }
}
