/*
 * Selects which result of a component is exposed, with fixed codes 0–23.
 */
namespace Rennodex.ModBusServer.Model.Analytic.Component
{
    public enum ComponentParamValueCategory
    {
        Concentration = 0,
        Area = 1,
        Height = 2,
        Time = 3,
        /// <summary>
        /// Number0–Number9 use codes 4–13 and UserFunctionResult0–9 use 14–23, so the index is the
        /// code minus 4 or minus 14.
        /// </summary>
        Number0 = 4,
        Number1 = 5,
        Number2 = 6,
        Number3 = 7,
        Number4 = 8,
        Number5 = 9,
        Number6 = 10,
        Number7 = 11,
        Number8 = 12,
        Number9 = 13,
        UserFunctionResult0 = 14,
        UserFunctionResult1 = 15,
        UserFunctionResult2 = 16,
        UserFunctionResult3 = 17,
        UserFunctionResult4 = 18,
        UserFunctionResult5 = 19,
        UserFunctionResult6 = 20,
        UserFunctionResult7 = 21,
        UserFunctionResult8 = 22,
        UserFunctionResult9 = 23
    }
}
