namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Codes the register map answers a ModBus master with, in the range of <see cref="ModBusError"/>.
    /// </summary>
    public enum ErrorCode : byte
    {
        NoneError = ModBusError.None,

        /// <summary>
        /// No command executor is set: the panel runs no profile whose instrument could take the command.
        /// </summary>
        CommandExecutorNotExists = ModBusError.DeviceNotConnected,

        /// <summary>
        /// Only its name is used: the text of a server error that came with no socket error code.
        /// </summary>
        SocketError = 0xFF
    }
}
