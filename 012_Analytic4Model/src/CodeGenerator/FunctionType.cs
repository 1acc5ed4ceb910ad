/*
 * The four allowed function_type strings; GetValues for ScriptTypes.FunctionType returns these
 * same four in this order.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class FunctionType
    {
        public const string polynomial = "polynomial";
        public const string piecewise = "piecewise";
        public const string tabular = "tabular";
        public const string average = "average";
    }
}
