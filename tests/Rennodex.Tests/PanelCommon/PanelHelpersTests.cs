/*
 * Tests panel helpers without a server: PanelStorage's keyed settings and XML round trip,
 * WaitHelper's two waiting modes, plugin type discovery in the program folder, culture-independent
 * JSON number conversion, and DiagnosticLog's recording, player log, ageing and compression.
 * DiagnosticLogTests drives a log through a fake device whose traffic events the log subscribes
 * to. The log tests change DiagnosticLog's static settings and restore them in finally, because
 * those settings are shared by every log in the process.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.ProxyModel;
using Xunit;

namespace Rennodex.Tests.PanelCommon
{
    public class PanelHelpersTests
    {
        [Fact]
        public void PanelStorage_SetReplacesAndSurvivesXmlRoundTrip()
        {
            var storage = new PanelStorage();
            var changes = new List<string>();
            // ItemChanged fires on every set, including one that replaces a key's value.
            storage.ItemChanged += (key, value) => changes.Add(key + "=" + value);

            storage["pnl_url"] = "http://127.0.0.1:1";
            storage["pnl_url"] = "http://127.0.0.1:2";
            storage["other"] = "x";

            // Setting an existing key replaces its value, so three sets leave two items.
            Assert.Equal(2, storage.Items.Count);
            Assert.Equal(new[] { "pnl_url=http://127.0.0.1:1", "pnl_url=http://127.0.0.1:2", "other=x" }, changes);

            var read = storage.SerializeToStrig().DeserializeFromString<PanelStorage>();

            Assert.Equal("http://127.0.0.1:2", read["pnl_url"]);
            Assert.Equal("x", read["other"]);
            Assert.Null(read["absent"]);
            // A missing key gives the type's default rather than an exception: null for strings, 0
            // for int.
            Assert.Equal(0, new SerializableDictionary<string, int>()["absent"]);
        }

        [Fact]
        public void WaitHelper_TimesOutWithoutBreakDelegate_AndWaitsUntilBreakWithIt()
        {
            var watch = Stopwatch.StartNew();
            // Without a break delegate the int is a time limit: the wait returns false after about
            // 100 ms; the 5000 ms bound leaves room for slow machines.
            Assert.False(WaitHelper.Wait(() => false, 100));
            Assert.InRange(watch.ElapsedMilliseconds, 100, 5000);

            // With a break delegate the int is the polling period: no time limit of its own.
            int polls = 0;
            // The condition is first true on the sixth poll (6 > 5), so the wait returns true.
            Assert.True(WaitHelper.Wait(() => ++polls > 5, 1, () => false));
            int breaks = 0;
            // The break delegate is true on its fourth call, which ends the wait with false.
            Assert.False(WaitHelper.Wait(() => false, 1, () => ++breaks > 3));
        }

        [Fact]
        public void TypesCollector_FindsPluginTypesOfTheProgramFolder()
        {
            var types = TypesCollector.GetTypes<IInstrument>();

            Assert.Contains(types, t => t.Assembly.GetName().Name == "Rennodex.Panel.Passive.Terminal");
            Assert.DoesNotContain(types, t => t.IsAbstract || t.IsInterface);
        }

        [Fact]
        public void JsonNumber_ReachesAnEditableItemUnchanged_OnADecimalCommaSystem()
        {
            var culture = CultureInfo.CurrentCulture;
            // ru-RU uses a comma as its decimal separator, so any culture-dependent step between
            // "1.5" and the item would change the value.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                double value = 0;
                var item = new EditableItem<double>("Volume", () => value, v => value = v);

                item.Value = JsonElementToValueConverter.GetValue(JsonDocument.Parse("1.5").RootElement);

                Assert.Equal(1.5, value);
            }
            finally
            {
                // Restored so later code on this thread sees the original culture.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }

    public class DiagnosticLogTests
    {
        private sealed class Device : IDiagnosticLogSupport
        {
            public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
            public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
            public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
            public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

            public void Rx(params byte[] data) => DiagDataRx?.Invoke(this, new ArraySegment<byte>(data));
            public void Tx(params byte[] data) => DiagDataTx?.Invoke(this, new ArraySegment<byte>(data));
            public void TextRx(string text) => DiagDataTextRx?.Invoke(this, text);
            /// <summary>
            /// Shows whether anything is still subscribed, so the test can check that Close
            /// detaches the log.
            /// </summary>
            public bool HasListeners => DiagDataRx != null || DiagDataTx != null || DiagDataTextRx != null || DiagDataTextTx != null;
        }

        [Fact]
        public void DiagnosticLog_WritesTrafficForPlayerAndUpload_StopsOnClose_AndAges()
        {
            var profile = "test-" + Guid.NewGuid().ToString("N");
            var device = new Device();
            // Saved here and restored in finally, because these are static settings shared by
            // every DiagnosticLog.
            var writeBinary = DiagnosticLog.WriteBinaryLog;
            var lifeTime = DiagnosticLog.LogLifeTime;
            var checkPeriod = DiagnosticLog.AgeCheckPeriod;
            DiagnosticLog.WriteBinaryLog = true;
            // A 300 ms lifetime checked every 50 ms makes the log age well within the 5 s wait
            // below.
            DiagnosticLog.LogLifeTime = TimeSpan.FromMilliseconds(300);
            DiagnosticLog.AgeCheckPeriod = 50;
            try
            {
                var aged = new ManualResetEventSlim();
                var log = new DiagnosticLog(device, profile, "PM3", 15, "PM3 127.0.0.1:2010", "127.0.0.1:2010");
                log.Aged += l => aged.Set();
                device.Rx(1, 2, 3);
                device.Tx(9);
                device.TextRx("text");

                Assert.True(aged.Wait(5000));
                log.Close();
                // Sent after Close, so it must not reach the files: the Rx file below still holds
                // only 1, 2, 3.
                device.Rx(4);

                Assert.True(log.IsClosed);
                Assert.False(device.HasListeners);
                // The text event adds nothing to the binary Rx file; only raw bytes are written
                // there.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(log.RxFileName));
                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(log.TxFileName));

                // The log player finds the recording by plugin id and address.
                var plog = Directory.EnumerateFiles(DiagnosticLog.BinaryLogFolder, "*" + PlayerLog.Extension, SearchOption.AllDirectories)
                    .Single(f => f.Contains(profile));
                using var reader = new PlayerLogReader(plog);
                Assert.Equal("PM3", reader.Header.Type);
                Assert.Equal("127.0.0.1", reader.Header.Ip);
                // The player log keeps each chunk with its direction, in the order the events
                // fired, and Read returns null at the end.
                var first = reader.Read();
                var second = reader.Read();
                Assert.Equal(PlayerLog.Rx, first.Direction);
                Assert.Equal(new byte[] { 1, 2, 3 }, first.Data);
                Assert.Equal(PlayerLog.Tx, second.Direction);
                Assert.Equal(new byte[] { 9 }, second.Data);
                Assert.Null(reader.Read());
            }
            finally
            {
                DiagnosticLog.WriteBinaryLog = writeBinary;
                DiagnosticLog.LogLifeTime = lifeTime;
                DiagnosticLog.AgeCheckPeriod = checkPeriod;
                // Deletes only this test's profile folder inside the shared binary log folder.
                var folder = Path.Combine(DiagnosticLog.BinaryLogFolder, profile);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void DiagnosticLog_CompressPacksAndRemovesTheSource()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".diag");
            File.WriteAllBytes(file, new byte[] { 5, 6, 7 });

            // With true, Compress deletes the source file and returns the path of a gzip file
            // holding the same bytes.
            var gz = DiagnosticLog.Compress(file, true);

            Assert.False(File.Exists(file));
            using (var stream = new System.IO.Compression.GZipStream(File.OpenRead(gz), System.IO.Compression.CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Assert.Equal(new byte[] { 5, 6, 7 }, ms.ToArray());
            }
            File.Delete(gz);
        }
    }
}
