/*
 * Holds a list of mode items plus a table of strings. Each item has a tagged type, a key with
 * keyArgs, further args and a fmt string.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public class A4ModeConfig
    {
        public A4ModeConfigItem[] items { get; set; }
        /// <summary>
        /// The table is jagged, so its rows may differ in length and any row may be null.
        /// </summary>
        public string[][] table { get; set; }
    }

    public class A4ModeConfigItem
    {
        [ScriptTypeAttr(ScriptTypes.ModeConfigItemType)]
        public string type { get; set; }

        public string key { get; set; }
        public string[] keyArgs { get; set; }
        public string[] args { get; set; }
        public string fmt { get; set; }
    }
}
