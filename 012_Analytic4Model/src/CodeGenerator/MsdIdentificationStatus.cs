/*
 * The pass and not_pass strings, listed by GetValues for ScriptTypes.MsdIdentificationStatus.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class MsdIdentificationStatus
    {
        public const string pass = "pass";
        public const string not_pass = "not_pass";
    }
}
