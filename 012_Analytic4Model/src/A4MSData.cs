/*
 * Holds a mass spectrum detector's data: an optional count, the MSD panel components, arrays of
 * rule definitions and identification search results, and extra values.
 */
namespace Analytic4.Model
{
    /// <summary>
    /// Mass Spectrum детектор
    /// </summary>
    public class A4MSData
    {
        /// <summary>
        /// Nullable, so an absent count stays null rather than reading as 0.
        /// </summary>
        public int? count
        { 
            get;
            set;
        }

        public MSDPanelComponents msd_components 
        {
            get; 
            set;
        }

        public A4MSRulesDefinition[] rules
        {
            get;
            set;
        }

        /// <summary>
        /// Результат поиска идентификации
        /// </summary>
        public A4MSSearchResult[] search_result
        {
            get;
            set;
        }

        public A4Extra extra
        {
            get; set;
        }
    }
}
