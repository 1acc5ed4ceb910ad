/*
 * Defines placeholder tokens for pressure, temperature and vacuum units; IsAnyMask reports whether
 * a string contains at least one of them and returns false for null or empty input.
 */
namespace Rennodex.Panel.Common.Primitives
{
    /// Статический класс для работы с масками единиц измерения.
    public static class UnitMasks
    {
        public static string Pressure => "%Pressure%";

        public static string Temperature => "%Temperature%";


        public static string Vacuum => "%Vacuum%";
      

        public static bool IsAnyMask(string source)
        {
            return !string.IsNullOrEmpty(source) && (source.Contains(Pressure) || source.Contains(Vacuum) || source.Contains(Temperature));
        }
    }
}
