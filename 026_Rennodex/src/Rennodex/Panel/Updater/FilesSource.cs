using System.IO.Packaging;

namespace Rennodex.Panel.Updater;

/// <summary>
/// Исключение, отражающее тот факт, что архив ПО непроверенный
/// </summary>
public class NotSignedException : Exception
{
}

/// <summary>
/// Вспомогательный класс для составления и раскладывания пакета Со скачанной версией ПО
/// </summary>
public static class FilesSource
{
    /// <summary>
    /// Декомпрессирует архив ПО, загруженного с сервера
    /// </summary>
    /// <param name="sourcePath">Путь к файлу пакета</param>
    /// <returns>Список имен файлов пакета и их потоков</returns>
    public static IEnumerable<KeyValuePair<string, KeyValuePair<Stream, double>>> GetFiles(string sourcePath)
    {
        // The iterator is lazy, so the package stays open until enumeration ends. Each part stream
        // must be fully read before moving to the next part.
        using var package = Package.Open(sourcePath, FileMode.Open);
        if (!package.CheckSignature()) throw new NotSignedException();

        var ar = package.GetParts().OfType<PackagePart>().ToArray();
        // This is the progress before each part. With 4 parts, delta is 25, so the reported values
        // are 0, 25, 50 and 75.
        var delta = 100.0 / ar.Length;
        var p = 0.0;
        foreach (var ppart in ar)
        {
            yield return new KeyValuePair<string, KeyValuePair<Stream, double>>(ppart.Uri.ToString(), new KeyValuePair<Stream, double>(ppart.GetStream(), p));
            p += delta;
        }
    }

    /// <summary>
    /// Подготавливает пакет ПО для публикации
    /// </summary>
    /// <param name="sourceFolder">Файлы, из которых собирается пакет</param>
    /// <param name="targetFileName">Путь к файлу пакета</param>
    public static void CreatePackage(string sourceFolder, string targetFileName)
    {
        using (var package = Package.Open(targetFileName, FileMode.Create))
        {
            var ar = Directory.EnumerateFiles(sourceFolder, "*.*", SearchOption.AllDirectories);
            foreach (var f in ar)
            {
                // Skipped because a part URI cannot carry a "#" fragment.
                if (f.Contains("#")) continue;
                // The part name is the file path with the sourceFolder text removed. Upload later
                // recreates this layout under its root folder.
                var uri = PackUriHelper.CreatePartUri(new Uri(f.Replace(sourceFolder, ""), UriKind.Relative));
                var sourceStream = package.CreatePart(uri, "application/octet-stream", CompressionOption.Maximum).GetStream();
                // The file is opened with read-write access, so a read-only or locked source file
                // stops packaging.
                using (var fileStream = new FileStream(f, FileMode.Open, FileAccess.ReadWrite))
                    fileStream.CopyTo(sourceStream);

                package.Flush();
            }

            package.Sign();
        }
    }
}
