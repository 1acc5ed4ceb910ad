/*
 * Two method-type strings, returned in this order by GetValues for ScriptTypes.MethodType.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class MethodType
    {
        public const string classic = "classic";
        public const string msdChannel = "msd_channel";
    }
}
