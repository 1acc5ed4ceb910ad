namespace Rennodex.Periphery.AS2M24
{
    /// <summary>
    /// Sample tray state. It is internal, so only this plugin's assembly can use it.
    /// </summary>
    internal enum LoadingStatus
    {
        /// <summary>
        /// простое состояние
        /// </summary>
        Idle,
        /// <summary>
        /// выполняется процесс загрузки
        /// </summary>
        Loading,
        /// <summary>
        /// выполняется процесс разгрузки
        /// </summary>
        Unloading
    }
}
