/*
 * Two source strings, scan and sim, listed by GetValues for ScriptTypes.Msd41SourceType.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class Msd41SourceType
    {
        public const string scan = "scan";
        public const string sim = "sim";
    }
}
