/*
 * Names a set of injections by their integer ids, with a nullable group id, a date string and
 * extra slots.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4Group
    {
        public int? id { get; set; }

        [ScriptTypeAttr(ScriptTypes.Date)]
        public string date { get; set; }

        public string name { get; set; }

        public int[] injection_ids { get; set; }

        public A4Extra extra { get; set; }
    }
}
