/*
 * Calibration levels: A4GradLevels wraps an array of A4GradLevel and two nullable settings. Each
 * level lists the injection ids it uses, the ids it rejects, a reject flag and its own component
 * set.
 */
namespace Analytic4.Model
{
    public class A4GradLevels
    {
        public int? msd_identification_count { get; set; }

        public bool? q3 { get; set; }

        public A4GradLevel[] values { get; set; }

        public A4Extra extra { get; set; }
    }

    public class A4GradLevel
    {
        public string id { get; set; }

        public int[] inj_ids { get; set; }

        public string name { get; set; }

        public bool is_reject { get; set; }

        /// <summary>
        /// Kept apart from inj_ids; nothing here checks that the rejected ids are among the used
        /// ones.
        /// </summary>
        public int[] reject_inj_ids { get; set; }

        public A4MethodComponents components { get; set; }

        public A4Extra extra { get; set; }
    }
}
