using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using PowerMonitor;
using PowerMonitor.Interfaces;
using Xunit;

namespace Rennodex.Tests.Net48.Services
{
    /// <summary>
    /// 112's power service under mono-service: a client on net.tcp port 63240 registers, reads the
    /// settings of PowerSettings.xml beside the program and gets the status the service polls.
    /// </summary>
    public sealed class PowerMonitorServiceTests : IDisposable
    {
        /// <summary>
        /// The folder is unique per test instance, so the settings file written here is never
        /// shared; Dispose deletes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "powermonitor-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void Client_Registers_GetsTheSettingsOfTheFile_AndStatusUpdates()
        {
            // The program is copied so that a settings file can be written beside it without
            // changing the build folder.
            CopyDirectory(ServiceProcess.BuildFolder("112_PowerMonitor"), _folder);
            // These values are the ones asserted after GetSettings: 7.5, Standard and COM port 3.
            File.WriteAllText(Path.Combine(_folder, "PowerSettings.xml"),
                "<PowerSettings><ShutdownTimeOut>7.5</ShutdownTimeOut><DeviceType>Standard</DeviceType>" +
                "<ConnectionParameters><ConnectionType>Com</ConnectionType><ComPort>3</ComPort></ConnectionParameters></PowerSettings>");

            using (var service = new ServiceProcess(_folder, "PowerMonitor.exe"))
            {
                Assert.True(service.WaitForPort(63240), "the power service did not listen on 63240");
                var client = new PowerClient();
                var factory = new DuplexChannelFactory<IPowerService>(new InstanceContext(client), new NetTcpBinding(SecurityMode.None),
                    new EndpointAddress("net.tcp://localhost:63240/Power"));
                try
                {
                    var channel = factory.CreateChannel();
                    // Registration comes before the wait, since status callbacks are expected only
                    // for registered clients.
                    channel.Register();
                    var settings = channel.GetSettings();

                    Assert.Equal(7.5, settings.ShutdownTimeOut);
                    Assert.Equal(PowerDeviceType.Standard, settings.DeviceType);
                    Assert.Equal(3, settings.ConnectionParameters.ComPort);
                    // The service polls every 5 s and calls every registered client back.
                    Assert.True(client.Updated.Wait(TimeSpan.FromSeconds(15)), "no status update reached the client");
                }
                finally
                {
                    factory.Abort();
                }
            }
        }

        public void Dispose()
        {
            // Any failure to delete is swallowed, so cleanup never fails the test.
            try { Directory.Delete(_folder, true); } catch { }
        }

        /// <summary>
        /// Only top-level files are copied, not subfolders; File.Copy throws if the target file
        /// exists, and the target folder is new.
        /// </summary>
        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }

        /// <summary>
        /// The callback behaviour is set for the same reason as in the ModBus test: updates arrive
        /// on a pool thread while the test waits.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class PowerClient : IPowerServiceClient
        {
            public readonly ManualResetEventSlim Updated = new ManualResetEventSlim();

            public void ShutDown()
            {
            }

            public void UpdateStatus(PowerItem powerItem)
            {
                // The first update sets the event; later updates leave it set.
                Updated.Set();
            }

            public void SettingsChanged()
            {
            }
        }
    }
}
