/*
 * Holds a filter list in which each A4FilterInfo has a string id, an on/off flag, detector info,
 * untyped settings and extra slots.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4Filters
    {
        public A4FilterInfo[] values { get; set; }

        public A4Extra Extra { get; set; }
    }

    public class A4FilterInfo : IA4FilterInfo, IIdItem
    {
        public string id { get; set; }

        public bool? is_on { get; set; }

        public A4DetectorInfo detector_info { get; set; }

        /// <summary>
        /// Typed dynamic, so its shape depends on whatever is stored, not on this class.
        /// </summary>
        public dynamic settings { get; set; }

        public A4Extra extra { get; set; }
    }
}
