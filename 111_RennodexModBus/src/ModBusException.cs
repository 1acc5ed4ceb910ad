namespace Rennodex.ModBus
{
    /// <summary>
    /// The non-zero members follow the protocol's exception codes in order, Illegalfunction being 1
    /// through MemoryParityError being 8, so casting a received code byte to this enum gives the
    /// matching member. None is 0 and means the response carried no exception, which is why it
    /// comes first; any reordering or inserted member would shift every mapping after it.
    /// </summary>
    public enum ModBusException
    {
        None,
        /// <summary>
        /// Illegal function: Error code 01. The function recieved in the query is not recognizable or not allowed by the slave.
        /// </summary>
        Illegalfunction,

        /// <summary>
        /// IllegalDataAddress: Error code 02. The data address recieved in the query is not available on the slave.
        /// </summary>
        IllegalDataAddress,

        /// <summary>
        /// IllegalDataValue:Error code 03. The value of in the query is not allowed for the slave.
        /// </summary>
        IllegalDataValue,

        /// <summary>
        /// DeviceFailure: Error code 04. Unrecoverable error occured while the slave was attempting to perform the requested function.
        /// </summary>
        DeviceFailure,

        /// <summary>
        /// Acknowledge: Error code 05. The specialized use with polling messages using function code 0×00, while 
        /// a long-duration program command is being executed, will cause the Slave to respond to the Poll message 
        /// with an Acknowledge exception response. This response indicates “Host must re-send Poll message later” 
        /// to acquire the latest Slave status.
        /// </summary>
        Acknowledge,

        /// <summary>
        /// SlaveDeviceBusy: Error code 06. The Slave is engaged in processing a long-duration program command; 
        /// the Host should retry later.
        /// </summary>
        SlaveDeviceBusy,

        /// <summary>
        /// NegativeAcknowledge: Error code 07. The Slave cannot perform the program function received in the query.
        /// </summary>
        NegativeAcknowledge,

        /// <summary>
        /// MemoryParityError: Error code 08. The Slave attempted to read extended memory, but detected a parity error 
        /// in memory.
        /// </summary>
        MemoryParityError
    }
}
