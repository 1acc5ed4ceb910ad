/*
 * Declares the WCF contracts for a duplex service. Clients register under a device number through
 * IModBusService. The server then calls them back through IModBusServiceClient to serve each
 * Modbus function aimed at that number. ModBusError values 1 to 8 follow the standard Modbus
 * exception codes, and 0 means success. ModBusAction lets one routine invoke any of the eight
 * callbacks.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Rennodex.ModBusWcfServer
{

    #region Enum

    [DataContract(Name = "ModBusError")]
    public enum ModBusError
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Illegalfunction = 1,

        [EnumMember]
        IllegalDataAddress = 2,

        [EnumMember]
        IllegalDataValue = 3,

        [EnumMember]
        DeviceFailure = 4,

        [EnumMember]
        Acknowledge = 5,

        [EnumMember]
        SlaveDeviceBusy = 6,

        [EnumMember]
        NegativeAcknowledge = 7,

        [EnumMember]
        MemoryParityError = 8
    }
    #endregion

    #region IModBusService

    /// <summary>
    /// Duplex contract: a registering caller's callback channel is how the server later reaches it.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IModBusServiceClient))]
    public interface IModBusService
    {
        /// <summary>
        /// The implementation returns false for numbers below 1, for numbers held by an open
        /// channel, and on any error.
        /// </summary>
        [OperationContract]
        bool RegisterDevice(int deviceNumber, string id);

        [OperationContract]
        void UnRegisterDevice(int deviceNumber, string id);

        [OperationContract]
        int[] GetRegisteredDevices();
    }
    #endregion

    #region IModBusServiceClient

    [ServiceContract]
    public interface IModBusServiceClient
    {
        /// <summary>
        /// Passed by ref so that the data and error code the client fills in travel back to the
        /// server in the reply.
        /// </summary>
        [OperationContract]
        void ReadCoils(ref ModBusWcfEventArgs e);

        [OperationContract]
        void ReadInputStatus(ref ModBusWcfEventArgs e);

        [OperationContract]
        void ReadHoldingRegisters(ref ModBusWcfEventArgs e);

        [OperationContract]
        void ReadInputRegisters(ref ModBusWcfEventArgs e);

        [OperationContract]
        void WriteSingleCoil(ref ModBusWcfEventArgs e);

        [OperationContract]
        void WriteSingleRegister(ref ModBusWcfEventArgs e);

        [OperationContract]
        void WriteMultipleCoils(ref ModBusWcfEventArgs e);

        [OperationContract]
        void WriteMultipleRegisters(ref ModBusWcfEventArgs e);
    }

    /// <summary>
    /// Matches the callback signatures, so one handler can forward any function with a lambda.
    /// </summary>
    internal delegate void ModBusAction(IModBusServiceClient client, ref ModBusWcfEventArgs e);
    #endregion
}
