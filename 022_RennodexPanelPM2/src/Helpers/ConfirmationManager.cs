using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Helpers;

/// <summary>
/// Lets a sender wait for the device to confirm a packet id; one event per id is reused.
/// </summary>
internal class ConfirmationManager
{
    private const int DefaultTimeout = 5000;

    private readonly Dictionary<byte, ManualResetEvent> _events = new();

    private ManualResetEvent GetEvent(byte key, bool reset = false)
    {
        ManualResetEvent mre;

        // Lock keeps a create racing with Update from making two events for the same id.
        lock (this)
        {
            if (!_events.TryGetValue(key, out mre))
            {
                _events[key] = mre = new ManualResetEvent(false);
            }

            if (reset)
            {
                mre.Reset();
            }
        }

        return mre;
    }

    public void Update(ConfirmationPacket packet)
    {
        foreach (var confirmation in packet.Confirmations)
        {
            GetEvent(confirmation.PacketId).Set();
        }
    }

    public bool WaitConfirmation(IPacket<byte> packet, int timeout = DefaultTimeout)
    {
        // Wait without resetting so a confirmation that arrived before this call still counts;
        // the event is reset afterwards so this confirmation cannot end a later wait.
        var mre = GetEvent(packet.Id);
        var confirmed = mre.WaitOne(timeout);
        mre.Reset();
        return confirmed;
    }
}
