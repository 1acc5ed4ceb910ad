/*
 * Identifier and display name of one smart operation item.
 */
namespace Rennodex.Panel3.Model.SmartOperation;

public class SmartOperationItemProxy
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}
