namespace Rennodex.ModBus
{
    /// <summary>
    /// Represents the method that will handle the mod bus read write event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The arguments for read write multiple mod bus function.</param>
    public delegate void ModBusReadWriteEventHandler(
        object sender,
         ModBusReadWriteEventArgs e);
}
