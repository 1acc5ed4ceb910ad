/*
 * Five mode-config item names, capitalized unlike the other value sets; GetValues for
 * ScriptTypes.ModeConfigItemType returns them in this order.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public static class ModeConfigItemType
    {
        public const string instrumentMethod = "InstrumentMethod";

        public const string instrument = "Instrument";

        public const string msd = "Msd";

        public const string device = "Device";

        public const string param = "Param";
    }
}
