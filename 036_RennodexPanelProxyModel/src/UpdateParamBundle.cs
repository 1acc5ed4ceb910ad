/*
 * Pairs a parameter proxy with an Update, Remove or Add action.
 */
namespace Rennodex.Panel.ProxyModel;

public class UpdateParamBundle
{
    public ParamProxy Param { get; set; }
    public ParamAction Action { get; set; }
}
