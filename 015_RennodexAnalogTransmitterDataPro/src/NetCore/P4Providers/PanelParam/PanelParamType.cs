/*
 * Classifies a panel parameter as Measured, Assigned, Controlled or Wrong.
 */
#region Using Directives

using System.ComponentModel.DataAnnotations;

#endregion

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam
{
    public enum PanelParamType
    {
        Measured,
        Assigned,
        Controlled,
        Wrong
    }
}
