/*
 * Saves an MSD method to a stream, loads it into GuiMSDSettings and checks how each
 * TypeLengthAnalysis mode sets LengthAnalysis. A second check uses Snapshot to undo an edit.
 */
using System.IO;
using Rennodex.MSD.Settings;
using Rennodex.MSD.Settings.UI;
using Xunit;

namespace Rennodex.Tests.Net48.Msd
{
    /// <summary>
    /// The MSD method editor's model (004): the window-free part of the editor assembly, which loads under Mono.
    /// </summary>
    public class MsdSettingsEditorTests
    {
        [Fact]
        public void MethodLoadedIntoTheEditorTakesTheLengthOfItsSourceAndReadsBack()
        {
            var method = new MSDSettings { TypeLengthAnalysis = TypeLengthAnalysis.SameChrom };
            method.Segments.Add(new Segment { Name = "S1", BeginTime = 2.5 });
            var file = new MemoryStream();
            method.Save(file);
            file.Position = 0;

            // With SameChrom the length follows AnalysChrom, 30; switching to MSDSet makes it
            // follow AnalysMSD, 12.
            var editor = new GuiMSDSettings(MSDSettings.Load(file)) { AnalysChrom = 30, AnalysMSD = 12 };
            Assert.Equal(30, editor.Settings.LengthAnalysis);
            editor.Settings.TypeLengthAnalysis = TypeLengthAnalysis.MSDSet;
            Assert.Equal(12, editor.Settings.LengthAnalysis);
            // In Value mode the length stays at its last value, 12, when AnalysChrom changes to
            // 40.
            editor.Settings.TypeLengthAnalysis = TypeLengthAnalysis.Value;
            editor.AnalysChrom = 40;
            Assert.Equal(12, editor.Settings.LengthAnalysis);

            // Restore returns the settings as they were when the snapshot was made, so the edit to
            // 99 is absent and the segment survives.
            using (var snapshot = new Snapshot(editor.Settings))
            {
                editor.Settings.LengthAnalysis = 99;
                var back = snapshot.Restore();
                Assert.Equal(TypeLengthAnalysis.Value, back.TypeLengthAnalysis);
                Assert.Equal(12, back.LengthAnalysis);
                Assert.Contains(back.Segments, s => s.Name == "S1" && s.BeginTime == 2.5);
            }
        }

        [Fact]
        public void EditorKeepsTheLengthOfAMethodItIsGiven()
        {
            // No AnalysChrom is set here, and the length of 25 that the given method carries is
            // kept.
            var editor = new GuiMSDSettings(new MSDSettings { TypeLengthAnalysis = TypeLengthAnalysis.SameChrom, LengthAnalysis = 25 });
            Assert.Equal(25, editor.Settings.LengthAnalysis);
        }
    }
}
