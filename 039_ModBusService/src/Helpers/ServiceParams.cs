namespace ModBusService.Helpers
{
    public static class ServiceParams
    {
        /// <summary>
        /// Starts with no switches, so reads before Args is set return null or false.
        /// </summary>
        private static CommandLineHelper _helper = new CommandLineHelper(new string[0]);

        /// <summary>
        /// Установить (не получить) аргументы для инициализации.
        /// </summary>
        public static string[] Args
        {
            set
            {
                _helper = new CommandLineHelper(value);
            }
        }

        /// <summary>
        /// Нужно ли включать режим дебга при запуске.
        /// </summary>
        public static bool IsDebugLogActive
        {
            get
            {
                // True when "/log" was passed in any letter case.
                return !string.IsNullOrEmpty(_helper[CommandLineHelper.DebugLogKey]);
            }
        }

        /// <summary>
        /// Параметры для начального масштабирования окна приложения.
        /// </summary>
        public static string InitialProfile
        {
            get
            {
                // Only presence is recorded, so this is non-null only when "/profile" was passed,
                // and then holds the marker text rather than a profile name.
                return _helper[CommandLineHelper.ProfileKey];
            }
        }
    }
}
