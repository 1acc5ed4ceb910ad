/*
 * The four identification strings; GetValues for ScriptTypes.IdentificationType returns them in
 * this order, and IA4MethodComponent.identification carries that tag.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class IdentificationType
    {
        public const string usual = "usual";
        public const string reper = "reper";
        public const string undetected = "undetected";
        public const string confirmative = "confirmative";
    }
}
