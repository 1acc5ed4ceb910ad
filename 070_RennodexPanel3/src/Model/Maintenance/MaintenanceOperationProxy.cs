/*
 * A transferable copy of a maintenance operation, with two extension methods that move data
 * between a MaintenanceOperation and the proxy through CopyTo. ToProxy creates a new proxy for the
 * operation. ToOperation writes into an operation the caller already holds.
 */
using System.Text.Json.Serialization;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Maintenance.Operations;

namespace Rennodex.Panel3.Model.Maintenance;

public class MaintenanceOperationProxy
{
    
    public bool IsActive { get; set; }
    public virtual string? Description { get; set; }
    public virtual string? Instruction { get; set; }
    public bool IsSignaled { get; set; }
    /// <summary>
    /// Being protected, Id is not read or written by System.Text.Json, which handles only public
    /// properties.
    /// </summary>
    protected string? Id { get; set; }
    public string? OperationId { get; set; }
    public int Limit { get; set; }
    public int Current { get; set; }
    public string? Units { get; set; }
    
}

public static class MaintenanceOperationHelper
{
    public static MaintenanceOperationProxy ToProxy(this
        MaintenanceOperation source)
    {
       
        var result = new MaintenanceOperationProxy();
        source.CopyTo(result);
        return result;
    }

    public static void ToOperation(this MaintenanceOperationProxy source, MaintenanceOperation target)
    {
        source.CopyTo(target);
    }
}
