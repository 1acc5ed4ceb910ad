namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class AnalyticPathHelper
    {

        /// <summary>
        /// Init must run before the path methods; until then the converter is null and those calls
        /// throw NullReferenceException.
        /// </summary>
        private static IAnalyticPathConverter _converter;
        private static string _analytic3Path;

        /// <summary>
        /// A second call replaces the converter for every caller in the process.
        /// </summary>
        public static void Init(IAnalyticPathConverter converter)
        {
            _converter = converter;
        }

        /// <summary>
        /// Получить путь к хроме на основе пути проекта и имени хромы
        /// </summary>
        /// <param name="projectPath">Путь к проекту</param>
        /// <param name="chromatogramFileName">Имя хромы</param>
        /// <returns>Путь к хроме</returns>
        public static string ChromatogramPath(string projectPath, string chromatogramFileName)
        {
            return _converter.ChromatogramPath(projectPath, chromatogramFileName);
        }

        /// <summary>
        /// Получить путь к методу на основе пути проекта и имени хромы
        /// </summary>
        /// <param name="projectPath">Путь к проекту</param>
        /// <param name="chromatogramFileName">Имя хромы</param>
        /// <returns>Путь к методу</returns>
        public static string MethodPath(string projectPath, string chromatogramFileName)
        {
            return _converter.MethodPath(projectPath, chromatogramFileName);
        }
    }
}
