/*
 * One indexed parameter, pairing an assigned value with a measured value, both as strings.
 */
namespace Rennodex.Panel3.Model.SmartOperation;

public class SmartOperationParamValueProxy
{
    public int Index { get; set; }
    public string? Assigned { get; set; }
    public string? Measured { get; set; }
}
