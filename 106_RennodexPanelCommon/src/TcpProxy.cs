/*
 * Forwards TCP connections from a local port to a fixed target host and port. Start blocks in an
 * accept loop and hands each client to its own background thread. That thread connects upstream
 * and copies bytes both ways on two more threads until either side ends. Stop ends the loop by
 * clearing IsRunning and stopping the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rennodex.Converter.Logger;

public class TcpProxy
{
    private readonly TcpListener _listener;
    public Boolean IsRunning { get; private set; }

    public TcpProxy(Int32 listenPort, String targetHost, Int32 targetPort)
    {
        _listener = new TcpListener(IPAddress.Any, listenPort);
        ListenPort = listenPort;
        TargetHost = targetHost;
        TargetPort = targetPort;
    }

    public Int32 ListenPort { get; }
    public String TargetHost { get; }
    public Int32 TargetPort { get; }

    public void Start()
    {
        IsRunning = true;
        _listener.Start();
        // The port is read back from the listener, so a listenPort of 0 logs the port the system
        // assigned.
        EventsLogger.Info(this, $"TCP Proxy запущен: слушает :{((IPEndPoint)_listener.LocalEndpoint).Port}, проксирует на {TargetHost}:{TargetPort}");

        while (IsRunning)
        {
            try
            {
                // Stop makes this blocking accept throw; the catches turn that into a loop exit.
                var client = _listener.AcceptTcpClient();
                new Thread(() => HandleClient(client)) { IsBackground = true }.Start();
            }
            catch (ObjectDisposedException) { break; }
            catch (SocketException) when (!IsRunning) { break; }
        }
    }

    public void Stop()
    {
        IsRunning = false;
        _listener.Stop();
    }

    private void HandleClient(TcpClient client)
    {
        TcpClient upstreamClient = null;

        try
        {
            using (client)
            {
                using (var clientStream = client.GetStream())
                {
                    upstreamClient = new TcpClient();
                    upstreamClient.Connect(TargetHost, TargetPort);

                    using (var upstreamStream = upstreamClient.GetStream())
                    {

                        var t1 = new Thread(() => CopyStream(clientStream, upstreamStream));
                        var t2 = new Thread(() => CopyStream(upstreamStream, clientStream));

                        t1.IsBackground = t2.IsBackground = true;
                        t1.Start();
                        t2.Start();
                        // When the client direction finishes, the upstream connection is closed so the
                        // other direction ends too. A direction finishes when its source reaches end of stream or throws.
                        t1.Join();
                        upstreamClient.Close();
                        t2.Join();
                    }
                }
            }
        }
        catch (Exception ex) { EventsLogger.Error(this, ex, "{AD5C0B3E-51BC-4CEF-8C5D-782FEC02313A}"); }
        finally { upstreamClient?.Close(); }
    }

    private static void CopyStream(System.IO.Stream src, System.IO.Stream dst)
    {
        byte[] buffer = new byte[4096];
        try
        {
            int read;
            // Read returns 0 only at end of stream, and each chunk is flushed at once. Errors end
            // the copy silently, which lets the Join calls in HandleClient finish after a socket
            // closes.
            while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dst.Write(buffer, 0, read);
                dst.Flush();
            }
        }
        catch { }
    }
}
