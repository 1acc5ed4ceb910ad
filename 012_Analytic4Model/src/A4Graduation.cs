/*
 * Ties a calibration function to a response string and its calibration points. Each A4GradPoint
 * records its injection, area, height, accuracy, quantity and concentration with deltas, dilution,
 * volume and a reject flag.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4Graduation
    {
        /// <summary>
        /// Any IA4Function implementation can be assigned, so a reader must check the concrete type
        /// or function_type before reading variant-specific fields.
        /// </summary>
        public IA4Function function { get; set; }

        [ScriptTypeAttr(ScriptTypes.ResponseType)]
        public string response { get; set; }

        public A4GradPoint[] points { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4GradPoint
    {
        public int? injection_id { get; set; }

        public double? area { get; set; }

        public double? height { get; set; }

        public double? accuracy { get; set; }

        public double? accuracy_percent { get; set; }

        public DeltaValue quantity { get; set; }

        public DeltaValue concentration { get; set; }

        public double? sample_dilution { get; set; }

        public DeltaValue sample_volume { get; set; }

        public bool? is_reject { get; set; }

        public A4Extra extra { get; set; }
    }
}
