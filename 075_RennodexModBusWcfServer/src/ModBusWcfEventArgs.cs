/*
 * WCF data contract for one Modbus request and its reply: start address, count, raw data bytes and
 * an exception code, where 0 means none.
 */
using System.Runtime.Serialization;


namespace Rennodex.ModBusWcfServer
{
    [DataContract(Name = "ModBusWcfEventArgs")]
    public class ModBusWcfEventArgs
    {
        [DataMember]
        public ushort Address { get; set; }

        [DataMember]
        public ushort Quantity { get; set; }

        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public byte Error { get; set; }
    }
}
