/*
 * Groups fixed string constants that name message types; as consts, their values are compiled into
 * each caller.
 */
namespace Rennodex.DataManager.Helpers
{
    public static class A4SMessageType
    {
        public const string CalcExecuted = "calc-executed";
        public const string Report = "report";
        public const string Text = "text";
    }
}
