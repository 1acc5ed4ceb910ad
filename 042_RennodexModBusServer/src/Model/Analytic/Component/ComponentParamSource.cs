/*
 * Tells whether a component parameter is taken from the component or its group.
 */
namespace Rennodex.ModBusServer.Model.Analytic.Component
{
    public enum ComponentParamSource
    {
        Component,
        Group
    }
}
