/*
 * Kind of panel parameter: measured, assigned, controlled or wrong.
 */
namespace Rennodex.ModBusServer.Model.Panel
{
    public enum PanelParamType
    {
        Measured,
        Assigned,
        Controlled,
        Wrong
    }
}
