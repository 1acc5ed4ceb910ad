/*
 * Maps plain names such as "logs/run.txt" to the parts of a System.IO.Packaging package, so parts
 * can be created, opened, deleted, listed and extracted as if they were files. Each method turns a
 * name into a part URI with PackUriHelper.CreatePartUri. GetStreamNames reverses that conversion,
 * so the names it lists can be passed back to GetStream. ExtractFiles relies on this round trip to
 * copy every part into a folder on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Rennodex.Logger.Helpers
{
    public static partial class PackageStorageExtension
    {
        public static Stream CreateStream(this Package package, string name, CompressionOption compression = CompressionOption.Normal,
            string contentType = null)
        {
            if (contentType == null)
            {
                // Without an explicit type, the content type comes from the name's extension.
                contentType = Extension2ContentType.Convert(Path.GetExtension(name));
            }

            // A relative name like "logs/a.txt" becomes the part URI "/logs/a.txt".
            Uri uri = PackUriHelper.CreatePartUri(new Uri(name, UriKind.Relative));
            PackagePart part = package.CreatePart(uri, contentType, compression);
            return part?.GetStream();
        }

        public static Stream GetStream(this Package package, string name)
        {
            // Uses the same name-to-URI conversion as CreateStream, so a name written there opens
            // here.
            Uri uri = PackUriHelper.CreatePartUri(new Uri(name, UriKind.Relative));
            return package.GetPart(uri).GetStream();
        }

        public static void DeleteStream(this Package package, string name)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(name, UriKind.Relative));
            package.DeletePart(uri);
        }

        public static IEnumerable<string> GetStreamNames(this Package package)
        {
            // Unescaping and trimming the leading '/' give back the name as passed to
            // CreateStream.
            return package.GetParts().Select(part => Uri.UnescapeDataString(part.Uri.OriginalString).TrimStart('/'));
        }

        public static void ExtractFiles(this Package package, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            // The trailing separator stops the prefix check from accepting a sibling folder, e.g.
            // "out2" against "out".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (string name in package.GetStreamNames())
            {
                string filename = Path.GetFullPath(Path.Combine(basePath, name));
                // An entry such as "../x" resolves outside basePath and stops the whole
                // extraction.
                if (!filename.StartsWith(basePath, StringComparison.Ordinal))
                {
                    throw new InvalidDataException($"Package entry '{name}' resolves outside of the extraction folder.");
                }

                Directory.CreateDirectory(Path.GetDirectoryName(filename) ?? string.Empty);

                // FileMode.Create overwrites existing files of the same name.
                using (FileStream fs = new (filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (Stream s = package.GetStream(name))
                    {
                        s.CopyTo(fs);
                    }
                }
            }
        }
    }
}
