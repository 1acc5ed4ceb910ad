/*
 * Static helpers that run the 31369 calculation for the plugin and classify chromatogram
 * components against one shared component dictionary. ExecuteISO6976 turns plugin settings into
 * CalculationOptions, optionally swapping in the OST measuring temperature. It initializes the
 * shared Reference data on the first run only, then converts the injection list to an analysis
 * list and calculates. The dictionary helpers all go through one lazily created
 * RFentaNixDictionary, and identity checks such as IsO2 compare the lookup result by reference
 * with that dictionary's static entries.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using static Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.PartsCalc;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using ChromInjection = Rennodex.IO.ProjectAccess.Injection;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public static class RFentaNix
    {
        public const string DllName = "Calculation.R-ObsaRen-2010.dll";

        public const double AirMultiplier = 3.73;

        #region ISO6976

        /// <summary>
        /// Cleared by the first ExecuteISO6976 call. While it is false, later calls skip
        /// Reference.Initialize, so options passed later (for example another ReferenceSetPath) do
        /// not reload reference data unless NeedInitReference is set back to true.
        /// </summary>
        private static bool _needInitRefererence = true;

        public static bool NeedInitReference
        {
            get { return _needInitRefererence; }
            set { _needInitRefererence = value; }
        }

        /// <summary>
        /// With ost true the options differ only in TemperatureTokenMeasure, which comes from
        /// TemperatureTokenMeasureOst. The result is returned after Calculate has run, so callers
        /// read its values directly.
        /// </summary>
        public static Calculation31369 ExecuteISO6976(PluginFentaNixSettings settings, InjectionList chroms, bool ost)
        {
            CalculationOptions calcOptions = ost ? ConvertTo31369FromOst(settings) : ConvertTo31369(settings);
            if (_needInitRefererence)
            {
                Reference.Initialize(calcOptions);
                _needInitRefererence = false;
            }

            Calculation31369 calculation31369 = new Calculation31369(true, calcOptions, ConvertTo31369(chroms));
            calculation31369.Calculate();

            return calculation31369;
        }

        static CalculationOptions ConvertTo31369FromOst(PluginFentaNixSettings settings)
        {
            CalculationOptions options = ConvertTo31369(settings);
            options.TemperatureTokenMeasure = settings.TemperatureTokenMeasureOst;

            return options;
        }

        static CalculationOptions ConvertTo31369(PluginFentaNixSettings settings)
        {
            // Amounts are always declared as molar percent; the remaining four options are copied
            // straight from settings.
            return new CalculationOptions
            {
                AmountPartType = PartType.Molar,
                AmountPartUnits = PartUnits.Percent,
                TemperatureTokenBurn = settings.TemperatureTokenBurn,
                TemperatureTokenMeasure = settings.TemperatureTokenMeasure,
                ReferenceSetPath = settings.ReferenceSetPath,
                DoGroupSummation = settings.DoGroupSummation
            };
        }

        static AnalyseList ConvertTo31369(InjectionList list)
        {
            return AnalyseConverter.ToAnalyseList(list);
        }

        /// <summary>
        /// Unlisted tokens give NaN rather than throwing, and the NaN carries on through
        /// TemperatureTokenToKelvin.
        /// </summary>
        public static double TemperatureTokenToCelsius(TemperatureToken token)
        {
            switch (token)
            {
                case TemperatureToken.C00: return 0;
                case TemperatureToken.C15: return 15;
                case TemperatureToken.C20: return 20;
                case TemperatureToken.C25: return 25;
                default: return double.NaN;
            }
        }

        /// <summary>
        /// For example, C20 gives 20 + 273.15 = 293.15.
        /// </summary>
        public static double TemperatureTokenToKelvin(TemperatureToken token)
        {
            return TemperatureTokenToCelsius(token) + 273.15;
        }

        #endregion

        #region работа с юниксикс словарем

        /// <summary>
        /// True only when every character of the lower-cased formula is a digit, 'h' or 'c'. For
        /// example, "C3H8" becomes "c3h8" and passes, "CO2" fails on 'o', and an empty formula
        /// gives false.
        /// </summary>
        public static bool IsOstComponent(RFentaNixComponent component)
        {
            string str = component.Formula.ToLowerInvariant();
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            foreach (char c in str)
            {
                bool found = false;
                foreach (var c2 in "0123456789hc")
                {
                    if (c != c2)
                    {
                        continue;
                    }

                    found = true;
                    break;
                }

                if (!found)
                    return false;
            }

            return true;
        }

        private static RFentaNixDictionary _rFentaNixDictionary;

        /// <summary>
        /// Created on first access and then reused, so every helper here reads the same instance.
        /// Constructing it also reassigns the static O2, N2 and H2S entries of RFentaNixDictionary.
        /// </summary>
        public static RFentaNixDictionary RFentaNixDictionary
        {
            get { return _rFentaNixDictionary ?? (_rFentaNixDictionary = new RFentaNixDictionary()); }
        }

        /// <summary>
        /// The component indexer tries Name, then Group, and returns DefaultComponent when nothing
        /// matches, so comparing the result by reference with the static O2 entry is enough. A
        /// match through the group also counts.
        /// </summary>
        public static bool IsO2(ChromInjection.Component component)
        {
            return ReferenceEquals(RFentaNixDictionary[component], RFentaNixDictionary.O2);
        }

        /// <summary>
        /// A calculation component is tested through its ParentComponent.
        /// </summary>
        public static bool IsO2(RFentaNixCalculationComponent component)
        {
            return IsO2(component.ParentComponent);
        }

        public static bool IsN2(ChromInjection.Component component)
        {
            return ReferenceEquals(RFentaNixDictionary[component], RFentaNixDictionary.N2);
        }

        public static bool IsN2(RFentaNixCalculationComponent component)
        {
            return IsN2(component.ParentComponent);
        }

        /// <summary>
        /// DefaultComponent is the sentinel the dictionary returns instead of null for a miss.
        /// </summary>
        public static bool IsDefaultComponent(RFentaNixComponent component)
        {
            return ReferenceEquals(RFentaNixDictionary.DefaultComponent, component);
        }

        /// <summary>
        /// Uses the string indexer, which has no H2S detector step. If the Name misses, the Group
        /// is tried, and DefaultComponent comes back when both miss.
        /// </summary>
        public static RFentaNixComponent GetFromDic(Component component)
        {
            RFentaNixComponent rFentaNixComponent = RFentaNixDictionary[component.Name];
            if (IsDefaultComponent(rFentaNixComponent))
            {
                rFentaNixComponent = RFentaNixDictionary[component.Group];
            }
            return rFentaNixComponent;
        }

        #endregion
    }
}
