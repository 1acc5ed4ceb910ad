/*
 * Two allowed strings, returned in this order by GetValues for ScriptTypes.ImprovedSpectrType.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class ImprovedSpectrType
    {
        public const string clear = "clear";
        public const string substraction = "substraction";
    }
}
