namespace Rennodex.ModBus
{
    /// <summary>
    /// Represents the method that will handle the mod bus write single event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The arguments for write single mod bus function.</param>
    public delegate void ModBusWriteSingleEventHandler(
        object sender,
        ModBusReadWriteEventArgs e);
}
