/*
 * Plain data describing an instrument: identifiers, serial number, connection state and
 * touch-screen update ability.
 */
namespace Rennodex.Panel3.Model;

public class OperativeInstrumentInfo
{
    public string Id { get; set; }

    public string PluginId { get; set; }

    public string SerialNumber { get; set; }

    public bool IsConnected { get; set; }

    public bool CanUpdateTouchScreen { get; set; }
}
