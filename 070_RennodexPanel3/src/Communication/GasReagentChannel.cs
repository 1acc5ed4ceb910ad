/*
 * Reagent gas channel: none, A or B; None is the default value.
 */
namespace Rennodex.Panel3.Communication
{
    public enum GasReagentChannel
    {
        None,
        A,
        B,
    }
}
