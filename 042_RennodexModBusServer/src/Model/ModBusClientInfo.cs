using System;

namespace Rennodex.ModBusServer.Model
{
  /// <summary>
  /// Сведения о подключенном клиенте ModBus
  /// </summary>
  public class ModBusClientInfo
  {
    /// <summary>
    /// Remote port of the master, taken from its TCP endpoint.
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Set from DateTime.UtcNow when the master is added; MasterClients sorts by it.
    /// </summary>
    public DateTime ConnectedAt { get; set; }

    public string Address { get; set; } = string.Empty;
  }
}
