/*
 * Pairs an instrument ID with its array of maintenance operation proxies.
 */
namespace Rennodex.Panel3.Model.Maintenance;

public class MaintenanceInstrumentProxy
{
    public string? ID { set; get;}
    public MaintenanceOperationProxy[]? Operations { get; set; }
}
