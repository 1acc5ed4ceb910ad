/*
 * Whether a method's analysis time comes from the chromatograph or the user.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodAnalysisTimeSource
    {
        Chromatograph,
        User,
    }
}
