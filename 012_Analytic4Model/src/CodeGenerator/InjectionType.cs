/*
 * Four injection-kind strings; GetValues for ScriptTypes.InjectionType returns exactly these, in
 * declaration order.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class InjectionType
    {
        public const string analysis = "analysis";
        public const string calibration = "calibration";
        public const string baseline = "baseline";
        public const string control = "control";
    }
}
