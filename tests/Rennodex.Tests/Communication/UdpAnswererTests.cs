/*
 * Checks UdpAnswerer, which listens on a UDP port and answers a datagram carrying its key text
 * with bytes from a callback. The key matches regardless of case. Any other text, even the key
 * followed by a newline, gets no reply and does not trigger the callback.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rennodex.GCEmulator.Communication;
using Xunit;

namespace Rennodex.Tests.Communication;

public class UdpAnswererTests
{
    private static int FreeUdpPort()
    {
        // Binds to port 0 to learn a free UDP port, then releases it.
        using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.Client.LocalEndPoint!).Port;
    }

    [Fact]
    public void AnswersDiscoveryDatagramWithKeyOnLoopback()
    {
        var port = FreeUdpPort();
        IPAddress? askedFor = null;
        // The answerer is not held in a variable; it keeps running on its own after construction.
        _ = new UdpAnswerer(port, ip =>
        {
            askedFor = ip;
            return Encoding.ASCII.GetBytes("VC answer");
        }, "Hello, Mozg!");

        using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
        // A 500 ms receive timeout turns a missing answer into a SocketException, so the loop
        // sends again, up to ten times.
        client.Client.ReceiveTimeout = 500;
        var key = Encoding.ASCII.GetBytes("hello, mozg!");

        byte[]? answer = null;
        for (var attempt = 0; attempt < 10 && answer == null; attempt++)
        {
            // The answerer binds in its own thread, so the first datagrams may come too early.
            client.Send(key, key.Length, new IPEndPoint(IPAddress.Loopback, port));
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                answer = client.Receive(ref from);
            }
            catch (SocketException)
            {
            }
        }

        Assert.Equal("VC answer", Encoding.ASCII.GetString(answer!));
        // The callback was given an address.
        Assert.NotNull(askedFor);
    }

    [Fact]
    public void IgnoresDatagramWithOtherText()
    {
        var port = FreeUdpPort();
        var answered = false;
        _ = new UdpAnswerer(port, ip =>
        {
            answered = true;
            return new byte[] { 1 };
        }, "Hello, Mozg!");

        using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        var other = Encoding.ASCII.GetBytes("Hello, Mozg!\n");
        for (var attempt = 0; attempt < 5; attempt++)
        {
            client.Send(other, other.Length, new IPEndPoint(IPAddress.Loopback, port));
            // Waits after each send so a reply would have time to arrive.
            Thread.Sleep(100);
        }

        Assert.False(answered);
    }
}
