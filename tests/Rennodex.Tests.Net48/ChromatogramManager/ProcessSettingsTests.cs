/*
 * Checks two settings round trips of the chromatogram model: a Processes list deep-copied by
 * Serializer, written to an XML file and read back, and an IniFile saved and reloaded while the
 * thread culture is ru-RU. Each test writes to a temp file named by a new GUID and deletes it in
 * finally, so runs never share a file.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Xunit;

namespace Rennodex.Tests.Net48.ChromatogramManager
{
    public class ProcessSettingsTests
    {
        [Fact]
        public void WatchedProcesses_CopiedAndSavedAsXml_LoadWithOwners()
        {
            // The program watches its processes while it copies them (BinaryFormatter) and saves the copy as XML.
            var process = new Process("Rennodex.Chromatogram.Noise.Process") { IsEnabled = false };
            process.Extras.Add(new Extra { Key = "Interval", Value = 2.5 });
            var changes = 0;
            // The counter is attached to the original extra, so it stays zero only if neither
            // copying nor saving raises PropertyChanged on the source object.
            process.Extras[0].PropertyChanged += (sender, e) => changes++;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var copy = Serializer.DeepClone(new Processes { process });
                Serializer.SerializeToXml(copy, file);
                var loaded = Serializer.DeserializeFromXml<Processes>(file).Single();

                Assert.Equal("Rennodex.Chromatogram.Noise.Process", loaded.Id);
                Assert.False(loaded.IsEnabled);
                var extra = loaded.Extras["Interval"];
                Assert.Equal(2.5, extra.Value);
                // Assert.Same needs the owner link to point at the loaded Process, not the
                // original, so owner references must be rebuilt after XML loading.
                Assert.Same(loaded, extra.FindOwner<Process>());
                Assert.Equal(0, changes);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void IniFile_SavedAndLoaded_KeepsValuesWhateverTheCulture()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // ru-RU writes 812.5 as 812,5, so this culture shows whether IniFile formats and
                // parses numbers independently of the current culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                var ini = new IniFile();
                var section = ini.AddSection("MainForm");
                section.AddKey("MainWindowHeight").SetValue(812.5);
                section.AddKey("Count").SetValue(3);
                section.AddKey("Path").SetValue(@"C:\Projects\DHA=1");
                ini.Save(file);

                var loaded = new IniFile();
                loaded.Load(file);
                // The section was added as "MainForm" and is looked up as "mainform", so this
                // relies on section names matching without regard to case.
                var read = loaded.GetSection("mainform");

                Assert.Equal(812.5, read.GetDouble("MainWindowHeight", 0));
                Assert.Equal(3, read.GetInt("Count", 0));
                // The value itself contains '=', the character INI lines also use between key and
                // value, and it must come back unchanged.
                Assert.Equal(@"C:\Projects\DHA=1", read.GetStringPath("Path", null));
                // A missing key yields the supplied default, here 7, rather than throwing.
                Assert.Equal(7, read.GetInt("Missing", 7));
                Assert.Null(loaded.GetSection("Project#0"));
            }
            finally
            {
                // The culture is restored even when an assertion fails, so later tests on the same
                // thread are not left running under ru-RU.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}
