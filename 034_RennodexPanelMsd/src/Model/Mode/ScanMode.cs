/*
 * Codes the standard, mrm and tmrm scan modes as 0 to 2.
 */
namespace Rennodex.Panel.MSD.Model.Mode
{
    public enum ScanMode
    {
        standard = 0,
        mrm = 1,
        tmrm = 2
    }
}
