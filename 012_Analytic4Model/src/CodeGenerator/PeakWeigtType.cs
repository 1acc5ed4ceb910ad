/*
 * Eight peak-weight strings with none first; GetValues for ScriptTypes.PeakWeightType returns them
 * in this order, and IA4MethodComponent.peak_weight carries that tag.
 */
namespace Analytic4.Model.CodeGenerator
{
    public static class PeakWeigtType
    {
        public const string none = "none";
        public const string x = "x";
        public const string xx = "xx";
        public const string y = "y";
        public const string yy = "yy";
        public const string nc = "nc";
        public const string ncc = "ncc";
        public const string dd = "dd";
    }
}
