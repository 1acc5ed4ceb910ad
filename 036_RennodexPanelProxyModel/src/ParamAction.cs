/*
 * Kinds of change a parameter bundle can carry.
 */
namespace Rennodex.Panel.ProxyModel;

public enum ParamAction
{
    Update,
    Remove,
    Add,
}
