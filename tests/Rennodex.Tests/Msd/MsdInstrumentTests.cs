/*
 * Tests an MSD instrument plugin by wiring it to an in-memory link instead of a detector.
 * LoopbackClient records every buffer the instrument writes and injects bytes as if the detector
 * sent them. DeviceSide builds a serializer with the same header and packet set, so a test can
 * decode the instrument's requests and encode the detector's replies. The first two tests raise
 * the connection, feed answer packets and check the state and scans the instrument builds from
 * them. The third sends a panel method through the JSON-to-packet path and reads it back through a
 * second instrument.
 */
using System.Collections.Concurrent;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model.Mode;
using Rennodex.Panel.MSD.Helpers;
using Xunit;

namespace Rennodex.Tests.Msd
{
    public class MsdInstrumentTests
    {
        /// <summary>
        /// Stands at the instrument's link boundary: keeps what the instrument writes and hands it
        /// what the detector would send.
        /// </summary>
        private class LoopbackClient : Client
        {
            /// <summary>
            /// Each Write is copied with ToArray, so a recorded buffer keeps its bytes even if the
            /// caller reuses its own; the concurrent queue accepts writes from any thread.
            /// </summary>
            public readonly ConcurrentQueue<byte[]> Sent = new ConcurrentQueue<byte[]>();
            /// <summary>
            /// The link always reports itself connected, so only Down can signal a lost connection.
            /// </summary>
            public override bool IsConnected => true;
            public override void Write(ArraySegment<byte> data) => Sent.Enqueue(data.ToArray());
            protected override bool Connect() => true;
            /// <summary>
            /// Up, Down and Receive raise the base client's events, letting the test choose exactly
            /// when the instrument sees a connect, a drop or incoming bytes.
            /// </summary>
            public void Up() => RaiseConnected();
            public void Down() => RaiseDisconnected();
            public void Receive(byte[] data) => RaiseDataReceived(new ArraySegment<byte>(data));
        }

        /// <summary>
        /// A new serializer on each call, built from the MSD header factory and every packet type
        /// PacketsManager lists, so it frames bytes the way the instrument expects to read them.
        /// </summary>
        private static PacketSerializer<uint> DeviceSide() =>
            new PacketSerializer<uint>(() => new MSDHeaderPacket(), new PacketsManager().Packets.ToArray());

        /// <summary>
        /// Writes all given packets into one buffer, so they arrive as a single message that the
        /// instrument has to split.
        /// </summary>
        private static byte[] Bytes(params IPacket<uint>[] packets)
        {
            var stream = new MemoryStream();
            DeviceSide().Serialize(stream, packets);
            return stream.ToArray();
        }

        [Fact]
        public void OnConnectTheInstrumentAsksTheDetectorAndTakesItsAnswers()
        {
            // The cast exposes MaxPumpSpeed, NoReceiveTimer and ScanBuilded, which the plugin
            // interface does not offer.
            var instrument = (Instrument)new Plugin().GetInstrument();
            instrument.Initialize(new InstrumentSettings());
            var link = new LoopbackClient();
            instrument.Connect(link);
            var scans = new List<object>();
            instrument.ScanBuilded += (_, scan) => scans.Add(scan);

            // Sent is read right after this call, so the test relies on the connect handler
            // writing its requests before Up returns.
            link.Up();

            var device = DeviceSide();
            // Each written buffer is decoded as one packet, and only command packets are kept.
            var asked = link.Sent.Select(b => device.Deserialize(new MemoryStream(b))).OfType<BaseCommandPacket>().Select(p => p.Code).ToArray();
            // The protocol version request must come first; the other requests are only checked
            // for presence, in any order.
            Assert.Equal(BaseCommand_Code.GetProtocolVersion, asked[0]);
            Assert.Contains(BaseCommand_Code.GetMethod, asked);
            Assert.Contains(BaseCommand_Code.GetMaxPumpSpeed, asked);

            // One message carrying two packets back to back, as the detector sends them.
            link.Receive(Bytes(
                new BaseFloatPacket { Code = 11, Value = 900 },
                new ScanPacket
                {
                    Counter = 7, Segment = 0, Scan = 0, Time10us = 6_000_000,
                    Centroids = new[] { new ScanCentroid { Mass = 69, Intensity = 1000 }, new ScanCentroid { Mass = 219, Intensity = 250 } }
                }));

            Assert.Equal(900.0, instrument.MaxPumpSpeed);
            var scan = Assert.IsType<CentroidScan>(Assert.Single(scans));
            Assert.Equal(7, scan.Number);
            // Time10us counts 10 µs units: 6_000_000 × 10 µs = 60 s, so BeginTime is in seconds.
            Assert.Equal(60f, scan.BeginTime);
            // Masses go to ArX and intensities to ArY, in the order the centroids were sent.
            Assert.Equal(new[] { 69f, 219f }, scan.ArX);
            Assert.Equal(new[] { 1000f, 250f }, scan.ArY);

            // The link drops: the instrument stops its reconnect timers.
            link.Down();
        }

        [Fact]
        public void WithoutReceiveTimersTheInstrumentStillTakesTheDetectorsAnswers()
        {
            var instrument = (Instrument)new Plugin().GetInstrument();
            // Set before Initialize, so the instrument is set up from the start without its
            // receive timers.
            instrument.NoReceiveTimer = true;
            instrument.Initialize(new InstrumentSettings());
            var link = new LoopbackClient();
            instrument.Connect(link);
            link.Up();

            link.Receive(Bytes(new BaseFloatPacket { Code = 11, Value = 900 }));

            Assert.Equal(900.0, instrument.MaxPumpSpeed);
        }

        [Fact]
        public void MethodSetFromThePanelGoesToTheDetectorAndComesBackTheSame()
        {
            // A standard (full scan) method as the panel's method editor sends it.
            var ui = new UiMsdMethod
            {
                CurrentScanMode = "standard",
                MsdMethod = new MethodUi
                {
                    IonSourceTemperature = 230, TransferLineTemperature = 250, AnalysisTime10us = 30_000_000, ScanFormat = 1,
                    Segments = new[]
                    {
                        new MethodSegmentUi
                        {
                            // 6_000_000 × 10 µs puts the segment start at 60 s; the 50_000 scan
                            // duration is 0.5 s and the 30_000_000 analysis time is 300 s.
                            BeginTime10us = 6_000_000, IsCatodeOn = true, ScanQ = 1,
                            Scans = new[] { new MethodScanUi { Duration10us = 50_000, MassesQ2 = new Rennodex.Panel.MSD.Range { Min = 50, Max = 500 }, TuneKey = "E+" } }
                        }
                    }
                }
            };
            var first = (Instrument)new Plugin().GetInstrument();
            // SetMethod takes the method as the panel's JSON string.
            first.SetMethod(Rennodex.Panel.Common.Primitives.Helpers.Serializer.JsonSerializeToString(ui));
            // The returned string is Base64 of the serialized device method packet, as the
            // decoding below shows.
            var xml = first.GetModeXml(ModeType.Mode);

            // What the detector is sent: the device method packet.
            var packet = Assert.IsType<MethodPacket>(DeviceSide().Deserialize(new MemoryStream(Convert.FromBase64String(xml))));
            Assert.Equal(230, packet.IonSourceTemperature);
            Assert.Equal(30_000_000u, packet.AnalysisTime10us);
            var segment = Assert.Single(packet.Segments);
            Assert.Equal(6_000_000u, segment.BeginTime10us);
            var scan = Assert.Single(segment.Scans);
            Assert.Equal(500, scan.MassesQ2.Max);
            // TuneKey is not a plain string in the packet; StrBuilder.GetString turns it back into
            // one for the comparison.
            Assert.Equal("E+", StrBuilder.GetString(scan.TuneKey));

            // Another instrument reads the stored method back in the panel's form.
            var back = Rennodex.Panel.Common.Primitives.Helpers.Serializer.JsonDeserializeFromString<UiMsdMethod>(
                ((Instrument)new Plugin().GetInstrument()).GetUiMode(xml));
            // The second instrument has no state of its own, so the scan mode name and masses must
            // be rebuilt from the stored string alone.
            Assert.Equal("standard", back.CurrentScanMode);
            Assert.Equal(50, Assert.Single(Assert.Single(back.MsdMethod.Segments).Scans).MassesQ2.Min);
        }
    }
}
