using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Rennodex.ModBusWcfServer;
using Xunit;

namespace Rennodex.Tests.Net48.Services
{
    /// <summary>
    /// 039's service hosting 075 under mono-service: a WCF client (net.tcp port 63241, the
    /// program's setting) registers a slave; ModBus TCP requests on port 502 go to the client
    /// registered for their unit, and a unit nobody registered is answered DeviceFailure.
    /// </summary>
    public sealed class ModBusServiceTests
    {
        [Fact]
        public void Client_RegistersASlave_ReceivesItsRequests_AndAnUnregisteredUnitIsRefused()
        {
            // Disposing ServiceProcess at the end of the using block ends the service for the next
            // test.
            using (var service = new ServiceProcess(ServiceProcess.BuildFolder("039_ModBusService"), "ModBusService.exe"))
            {
                // Both ports are polled first, because the service may still be starting when the
                // test connects.
                Assert.True(service.WaitForPort(63241), "the ModBus WCF service did not listen on 63241");
                Assert.True(service.WaitForPort(502), "the ModBus TCP server did not listen on 502");
                var slave = new Slave();
                // A duplex factory is used so that the service can call back into slave through
                // the InstanceContext.
                var factory = new DuplexChannelFactory<IModBusService>(new InstanceContext(slave), new NetTcpBinding(SecurityMode.None),
                    new EndpointAddress("net.tcp://localhost:63241/ModBusService"));
                try
                {
                    var channel = factory.CreateChannel();
                    // Only unit 17 is registered; unit 18 stays unregistered for the refusal case.
                    Assert.True(channel.RegisterDevice(17, "slave-17"));
                    Assert.Equal(new[] { 17 }, channel.GetRegisteredDevices());

                    using (var master = new TcpClient("127.0.0.1", 502))
                    {
                        var stream = master.GetStream();
                        // The 10 s timeout makes a missing answer fail the test instead of hanging
                        // it.
                        stream.ReadTimeout = 10000;

                        // Read holding registers 5..6 of unit 18: exception 0x83, code 4.
                        var request = new byte[] { 0, 1, 0, 0, 0, 6, 18, 3, 0, 5, 0, 2 };
                        stream.Write(request, 0, request.Length);
                        // The exception reply is exactly the 9 bytes asserted below.
                        var answer = new byte[9];
                        // Read may return fewer bytes than asked for, so the loop reads until all
                        // 9 have arrived.
                        for (var read = 0; read < answer.Length;)
                            read += stream.Read(answer, read, answer.Length - read);
                        Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 3, 18, 0x83, (byte)ModBusError.DeviceFailure }, answer);

                        // The same read of unit 17 is handed to its client.
                        request[6] = 17;
                        stream.Write(request, 0, request.Length);
                        // The callback runs on another thread, so the test waits up to 10 s on the
                        // event.
                        Assert.True(slave.Requested.Wait(TimeSpan.FromSeconds(10)), "the read did not reach the registered client");
                        Assert.Equal(5, slave.Request.Address);
                        Assert.Equal(2, slave.Request.Quantity);
                    }
                }
                finally
                {
                    // Abort tears the channel down without a graceful close, so cleanup does not
                    // block if the channel is faulted.
                    factory.Abort();
                }
            }
        }

        /// <summary>
        /// Multiple concurrency and no synchronisation context let callbacks run on a pool thread
        /// while the test thread blocks in Wait.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class Slave : IModBusServiceClient
        {
            public readonly ManualResetEventSlim Requested = new ManualResetEventSlim();
            public ModBusWcfEventArgs Request;

            public void ReadHoldingRegisters(ref ModBusWcfEventArgs e)
            {
                Request = e;
                // e is passed by ref, so the data set here is visible to the caller after the
                // callback returns.
                e.Data = new byte[] { 0, 1, 0, 2 };
                Requested.Set();
            }

            /// <summary>
            /// The other callbacks do nothing; this test only sends a holding-register read.
            /// </summary>
            public void ReadCoils(ref ModBusWcfEventArgs e) { }
            public void ReadInputStatus(ref ModBusWcfEventArgs e) { }
            public void ReadInputRegisters(ref ModBusWcfEventArgs e) { }
            public void WriteSingleCoil(ref ModBusWcfEventArgs e) { }
            public void WriteSingleRegister(ref ModBusWcfEventArgs e) { }
            public void WriteMultipleCoils(ref ModBusWcfEventArgs e) { }
            public void WriteMultipleRegisters(ref ModBusWcfEventArgs e) { }
        }
    }
}
