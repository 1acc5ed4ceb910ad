/*
 * Holds a register address, a register count, data bytes and an error byte, each marked as a
 * data-contract member.
 */
using System.Runtime.Serialization;

namespace Rennodex.ModBusServer.Model
{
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
