using System;
using System.Reflection;



namespace Rennodex.Panel.Common.Primitives.Helpers
{
    /// <summary>
    /// Variable names are the property names exactly, with no case folding. Both "get_" and "set_"
    /// are four characters long, so Substring(4) serves the getter and the setter.
    /// </summary>
    public static class EnvironmentVariables
    {

        /*
         * Доступ к параметру предоставляется через get-свойство с именем 
         * параметра после Get
         *      Get[Параметр]
         * Названия параметров чувствительны к регистру и строго формату, 
         * описанному выше.
         */

        #region Helpers

        private static string GetParam(string key)
        {
            return Environment.GetEnvironmentVariable(key);
        }

        private static void SetParam(string key, string value)
        {
            // The change is visible only to this process and to processes it starts afterwards.
            // Setting null removes the variable.
            Environment.SetEnvironmentVariable(key, value);
        }

        private static string GetParam(MethodBase method)
        {
            return GetParam(method.Name.Substring(4));
        }

        private static void SetParam(MethodBase method, string value)
        {
            SetParam(method.Name.Substring(4), value);
        }

        #endregion


        //
        // Параметры, доступные в глобальных переменных окружения
        #region Params

        /// Переменная окружения присутствует, 
        /// если процесс является запущенным из-под Планировщика заданий
        public static bool SCHEDULER_FREE => GetParam(MethodInfo.GetCurrentMethod()) != null;

        public static string PANEL_SESSION_ID
        {
            get => GetParam(MethodInfo.GetCurrentMethod());
            set => SetParam(MethodInfo.GetCurrentMethod(), value);
        }
        #endregion
    }
}
