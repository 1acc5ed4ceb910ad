using Rennodex.Panel.Updater;
using Xunit;

namespace Rennodex.Tests.Tools;

/// <summary>
/// The updater's distributive package: made from a folder by CreatePackage, read back by the
/// reader the device upload uses (GetFiles).
/// </summary>
public sealed class UpdaterPackageTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("updater-").FullName;

    [Fact]
    public void CreatePackage_PacksTheFolderTree_AndGetFilesReadsItBack()
    {
        var source = Path.Combine(_root, "dist");
        Directory.CreateDirectory(Path.Combine(source, "Setup"));
        File.WriteAllText(Path.Combine(source, "Setup", "setupPi.sh"), "#!/bin/sh\necho Installation complete\n");
        var payload = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(source, "Rennodex.Panel3.dll"), payload);
        // Files with '#' in the path stay out of the package.
        File.WriteAllText(Path.Combine(source, "draft#1.txt"), "not shipped");
        var package = Path.Combine(_root, "update.dat");

        FilesSource.CreatePackage(source, package);

        var files = FilesSource.GetFiles(package).Select(f =>
        {
            using var stream = f.Value.Key;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return (Name: f.Key, Bytes: copy.ToArray(), Percents: f.Value.Value);
        }).OrderBy(f => f.Name).ToArray();

        Assert.Equal(new[] { "/Rennodex.Panel3.dll", "/Setup/setupPi.sh" }, files.Select(f => f.Name));
        Assert.Equal(payload, files[0].Bytes);
        Assert.Equal("#!/bin/sh\necho Installation complete\n", System.Text.Encoding.UTF8.GetString(files[1].Bytes));
        // Progress runs from 0 in equal steps, one per file.
        Assert.Equal(new[] { 0.0, 50.0 }, files.Select(f => f.Percents).OrderBy(p => p));
    }

    public void Dispose()
    {
        try { Directory.Delete(_root, true); } catch { }
    }
}
