/*
 * Constructs number parameter 299, described as power control for the +-600V supply, with empty
 * formula strings and the transfer mode built from the Rx and TxOD flags.
 */
namespace Rennodex.Panel.Msd
{
    class LSS_ON_MV9_299_Param : Rennodex.Panel.MSD.Model.CanNumberParam
    {
        public LSS_ON_MV9_299_Param()
        {
            this.Name = "LSS_ON_MV9_299";
            this.Id = 299;
            this.Formula = "";
            this.DestFormula = "";
            this.Description= "Управление питанием +-600V (MV9)";
            this.TransferMode= Rennodex.Panel.MSD.Model.TransferMode.Rx|Rennodex.Panel.MSD.Model.TransferMode.TxOD;
        }
    }
}
