/*
 * Writes one Info entry through a LogManager writer under a fresh source and reads it back. The
 * first test goes through export and import into a second source; the second reads directly to
 * check a text with backslashes. Each test deletes the folders it made under LogManager.RootPath.
 */
using Rennodex.Logger;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class LogManagerTests
{
    [Fact]
    public void ExportedLogsImportUnderImportSourceAndReadBack()
    {
        // A GUID in the source name keeps each run's folders apart.
        var source = "FoundationExport" + Guid.NewGuid().ToString("N");
        var package = Path.GetTempFileName();
        // The writer is disposed, when it is disposable, before anything is read back.
        var writer = LogManager.GetLogWriter(source, "night");
        writer.Info("exported {0}", source);
        (writer as IDisposable)?.Dispose();
        try
        {
            LogManager.Export(LogManager.GetLastLogEntries(new[] { source }), package);
            LogManager.Import(package, source: "Import" + source);

            // Imported entries are expected under Import<source>/<source>, with the old source
            // nested inside the new one.
            var imported = Path.Combine("Import" + source, source);
            // Single requires exactly one Info entry.
            var entry = LogManager.GetLogEntries(new[] { imported }, "night").Single(e => e.Level == LogLevel.Info);
            Assert.Equal("exported " + source, entry.Text);
        }
        finally
        {
            File.Delete(package);
            Directory.Delete(Path.Combine(LogManager.RootPath, source), true);
            Directory.Delete(Path.Combine(LogManager.RootPath, "Import" + source), true);
        }
    }

    [Fact]
    public void TextWithBackslashReadsBackUnchanged()
    {
        var source = "FoundationPath" + Guid.NewGuid().ToString("N");
        var writer = LogManager.GetLogWriter(source, "night");
        // In a verbatim string, \n and \r are two plain characters each, and they must read back
        // unescaped.
        writer.Info(@"C:\new\readme.txt");
        (writer as IDisposable)?.Dispose();
        try
        {
            var entry = LogManager.GetLogEntries(new[] { source }, "night").Single(e => e.Level == LogLevel.Info);
            Assert.Equal(@"C:\new\readme.txt", entry.Text);
        }
        finally
        {
            Directory.Delete(Path.Combine(LogManager.RootPath, source), true);
        }
    }
}
