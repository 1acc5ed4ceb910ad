/*
 * A smart operation's id and its names in three per-language properties.
 */
namespace Rennodex.Panel3.Model.SmartOperation;

public class SmartOperationProxy
{
    public string? Id { get; set; }
    public string? NameRu { get; set; }
    public string? NameEn { get; set; }
    public string? NameZh { get; set; }
}
