/*
 * Bundles one method with its list of injection items under a numeric id, together with a name, a
 * user and a date. isMethod and methodId are non-nullable, so they default to false and 0, and
 * report is untyped.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4DataPack
    {
        public int id { get; set; }

        [ScriptTypeAttr(ScriptTypes.Date)]
        public string date { get; set; }

        public string name { get; set; }

        public string user_id { get; set; }

        public A4Method method { get; set; }

        public A4InjectionDataItems injectionDataItems { get; set; }

        public A4Extra extra { get; set; }

        public bool isMethod { get; set; }
        
        public int methodId { get; set; }

        public object report { get; set; }
    }
}
