/*
 * Bits of the UPS status field. ParseQ1 reads 128 as AC input down.
 */
namespace PowerMonitor.Ippon
{
    [System.Flags]
    public enum IpponUpsFlags
    {
        ACDown = 128
    }
}
