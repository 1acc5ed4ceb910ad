/*
 * Holds the error codes reported for ModBus requests, serialized as a data contract. Members None
 * through MemoryParityError take values 0–8 in order, and 1–8 match the standard ModBus exception
 * codes.
 */
using System.Runtime.Serialization;

namespace Rennodex.ModBusServer.Model
{
    [DataContract(Name = "ModBusError")]
    public enum ModBusError
    {
#pragma warning disable CA1707 // Удалите символы подчеркивания из имен элементов
        [EnumMember]
        None,
        [EnumMember]
        Illegalfunction,
        [EnumMember]
        IllegalDataAddress,
        [EnumMember]
        IllegalDataValue,
        [EnumMember]
        DeviceFailure,
        [EnumMember]
        Acknowledge,
        [EnumMember]
        SlaveDeviceBusy,
        [EnumMember]
        NegativeAcknowledge,
        [EnumMember]
        MemoryParityError,
        /// <summary>
        /// DeviceNotConnected is fixed at 0x32 (50), so CommandNotExecuted takes 51; neither is
        /// marked EnumMember, so neither is part of the data contract.
        /// </summary>
        DeviceNotConnected = 0x32,
        CommandNotExecuted
#pragma warning restore CA1707 // Удалите символы подчеркивания из имен элементов
    }
}
