/*
 * One module entry, serialized as-is by GetInfo, so the lowercase property names become the JSON
 * keys.
 */
namespace Rennodex.Analytic4.Calculations.Controllers
{
    /// <summary>
    /// Сведения о модуле.
    /// </summary>
    internal class InfoItem
    {
        public string name { get; set; }

        public string hash { get; set; }

        public string hashOriginal { get; set; }

        public string version { get; set; }
    }
}
