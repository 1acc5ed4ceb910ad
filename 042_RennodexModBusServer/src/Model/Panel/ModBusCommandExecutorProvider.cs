namespace Rennodex.ModBusServer.Model.Panel
{
    /// <summary>
    /// It must be set before a command parameter is written, or every command returns
    /// CommandExecutorNotExists.
    /// </summary>
    public static class ModBusCommandExecutorProvider
    {
        /// <summary>
        /// Свойство для указания интерфеса <see cref="IModBusCommandExecutor"/>
        /// </summary>
        public static IModBusCommandExecutor CommandExecutor { get; set; } = null;
    }
}
