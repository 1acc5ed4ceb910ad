/*
 * Lists the kinds of value read from a component: concentration, area, height, time, ten numbered
 * slots and ten user function results.
 */
#region Using Directives

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component
{
    public enum ComponentProviderValueCategory
    {
        Concentration,
        Area,
        Height,
        Time,
        Number0,
        Number1,
        Number2,
        Number3,
        Number4,
        Number5,
        Number6,
        Number7,
        Number8,
        Number9,
        /// <summary>
        /// The members run in sequence, so UserFunctionResultN has the underlying value 14 + N.
        /// </summary>
        UserFunctionResult0,
        UserFunctionResult1,
        UserFunctionResult2,
        UserFunctionResult3,
        UserFunctionResult4,
        UserFunctionResult5,
        UserFunctionResult6,
        UserFunctionResult7,
        UserFunctionResult8,
        UserFunctionResult9
    }
}
