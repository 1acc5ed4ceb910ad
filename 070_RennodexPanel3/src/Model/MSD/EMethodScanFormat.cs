/*
 * Scan data formats a method can select: centroids with profile, centroids, profile or raw.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodScanFormat
    {
        CentroidsProfile,
        Centroids,
        Profile,
        Raw,
    }
}
