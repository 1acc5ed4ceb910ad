/*
 * Scan modes a method can select: Mrm or DMrm; Mrm is the default.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodScanMode
    {
        Mrm,
        DMrm,
    }
}
