/*
 * Three shared string constants, passport, method_table and result_table, kept in one place for
 * reuse.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class CustomNamePlace
    {
        public const string passport = "passport";
        public const string methodTable = "method_table";
        public const string resultTable = "result_table";
    }
}
