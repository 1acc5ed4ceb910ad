/*
 * Holds the string ids of the currently selected component and scan.
 */
namespace Rennodex.Panel.MSD.Model.Mode
{
    public class MrmScanSettings
    {
        public string SelectedComponentId { get; set; }
        public string SelectedScanId { get; set; }
    }
}
