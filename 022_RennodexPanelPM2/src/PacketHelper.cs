/*
 * Raises a packet's Updated event with empty arguments, and returns quietly when the handler is
 * null.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2;

internal static class PacketHelper
{
    public static void RaiseUpdated(this EventHandler handler, IPacket<byte> sender)
    {
        if (handler == null)
        {
            return;
        }

        handler(sender, EventArgs.Empty);
    }
}
