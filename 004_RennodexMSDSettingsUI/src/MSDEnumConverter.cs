/*
 * Translates enum values to localized display text using a lookup table keyed by their ToString
 * names. The static constructor fills it once with GasReagent and TypeIonization entries.
 */
using System.Collections.Generic;

namespace Rennodex.MSD.Settings.UI
{
    public static class MSDEnumConverter
    {
        private static readonly Dictionary<string, string> Dictionary;

        /// <summary>
        /// Any value whose ToString matches a key is translated, whatever its type; other values
        /// come back as their own ToString. A null value throws, since ToString is called on it.
        /// </summary>
        public static string ConvertToString(object value)
        {
            if (Dictionary.ContainsKey(value.ToString())) return Dictionary[value.ToString()];
            return value.ToString();
        }

        static MSDEnumConverter()
        {
            // Names from both enums share one dictionary, so adding a name that already appears
            // makes this initializer throw and the type fail to initialize.
            Dictionary = new Dictionary<string, string>
                                 {
                                     {GasReagent.Not.ToString(), Properties.Resources.MSDEnumConverter_Not},
                                     {GasReagent.Methan.ToString(), Properties.Resources.MSDEnumConverter_Methan},
                                     {GasReagent.IsoButan.ToString(), Properties.Resources.MSDEnumConverter_Isobuthan},
                                     {GasReagent.CO2.ToString(), Properties.Resources.MSDEnumConverter_CO2},
                                     {
                                         TypeIonization.EI.ToString(),
                                         Properties.Resources.MSDEnumConverter_ElectronicIonization
                                         },
                                     {
                                         TypeIonization.CI.ToString(),
                                         Properties.Resources.MSDEnumConverter_ChemicalIonization
                                         },
                                     };
        }
    }
}
