/*
 * Opens saved scan data and builds MSDData from it. LoadFromStream reads settings and then the
 * method from one stream, then hands the same stream to a scan collection reader whose item type
 * follows the registration type. LoadFromFile opens the path with its extension changed to .msdx
 * through GetMsdStream, while RecordLoadFromFile opens the path as given and lets other handles
 * keep writing. Both tag the result with a file: provider string and turn any exception into null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.SavedData
{
    public class MsdStorage
    {
        /// <summary>
        /// Загрузить msd из потока
        /// </summary>
        public static MSDData LoadFromStream(Stream stream, bool inRecord = false)
        {
            // A null stream gives null instead of an exception.
            if (ReferenceEquals(stream, null)) return null;

            // Initializer assignments run in order, so the stream must hold settings before the
            // method, the order MsdScanWriter writes them.
            var result = new MSDData
                             {
                                 Settings = MSDSettings.Load(stream),
                                 Method = MSDMethod.Load(stream),
                                 Stream = stream
                             };

            // The registration type is taken before conversion, so scan parsing follows the value
            // stored in the file; missing settings fall back to TSim.
            var transReg = Helper.IsNull(result.Settings)
                               ? TypeRegistration.TSim
                               : result.Settings.TypeRegistration;
            if (Helper.IsNotNull(result.Settings))
            {
                result.Settings.TSimChina.UseStoreVersion = true;
                result.Settings = TSimConverter.ToOriginalMSDSettings(result.Settings);
            }

            // Any registration type other than Centroid, including unknown ones, reads profile
            // MSDScan items.
            switch (transReg)
            {
                case TypeRegistration.TSim:
                default:
                    // Only RecordLoadFromFile passes inRecord as true, which selects the Ex
                    // reader.
                    result.MsdScans = inRecord
                                           ? new LargeCollectionReaderEx<MSDScan>(stream)
                                           : new LargeCollectionReader<MSDScan>(stream);
                    break;

                case TypeRegistration.Centroid:
                    result.MsdScans = inRecord
                                           ? new LargeCollectionReaderEx<MSDCentroidScan>(stream)
                                           : new LargeCollectionReader<MSDCentroidScan>(stream);
                    break;
            }
            // The stream stays open and belongs to the result; MSDData closes it once its
            // references are released.
            return result;
        }

        public const string FileProvider = "file:";

        /// <summary>
        /// Расширение для записи
        /// </summary>
        public const string MSDExtension = ".msdx";

        /// <summary>
        /// Извлечь имя файла из провайдера
        /// </summary>
        public static string GetFileName(string provider)
        {
            // Null or empty gives null; without the prefix the string is returned as a path, and
            // "file:C:\\a.msdx" gives "C:\\a.msdx".
            if (string.IsNullOrEmpty(provider)) return null;
            if (provider.StartsWith(FileProvider))
            {
                return provider.Substring(FileProvider.Length);
            }
            return provider;
        }

        /// <summary>
        /// Загружает данные из провайдера
        /// </summary>
        public static MSDData LoadFromProviderString(string provider)
        {
            return LoadFromFile(GetFileName(provider));
        }

        /// <summary>
        /// Загружает данные из файла
        /// </summary>
        public static MSDData LoadFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            // The check is on fileName as given, while GetMsdStream opens it with the extension
            // replaced: run.dat is checked but run.msdx is read, and if run.msdx is absent the
            // catch returns null.
            if (File.Exists(fileName))
            {
                try
                {
                    var data = LoadFromStream(GetMsdStream(fileName), false);
                    // Built from the name as passed, so GetFileName on this Provider returns the
                    // same fileName.
                    data.Provider = FileProvider + fileName;
                    return data;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static MSDData RecordLoadFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;

            if (File.Exists(fileName))
            {
                try
                {
                    // Opened read-only with FileShare.ReadWrite so a writer can keep the file open
                    // and appending while it is read.
                    var data = LoadFromStream(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true);
                    data.Provider = FileProvider + fileName;
                    return data;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Открыть поток файла данных
        /// </summary>
        public static Stream GetMsdStream(string fileName, bool createNew = false)
        {
            var rawFileName = GetMsdFileName(fileName);

            // createNew creates or truncates the file for writing and lets others read it;
            // otherwise an existing file is opened read-only while others may keep writing.
            var stream = createNew
                ? new FileStream(rawFileName, FileMode.Create, FileAccess.Write, FileShare.Read)
                : new FileStream(rawFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // A newly created file is marked hidden; an opened one is reset to normal attributes.
            if (File.Exists(rawFileName))
                File.SetAttributes(rawFileName, createNew ? FileAttributes.Hidden : FileAttributes.Normal);
            return stream;
        }

        public static string GetMsdFileName(string fileName)
        {
            // For example C:\\d\\run.tmp becomes C:\\d\\run.msdx.
            return Path.ChangeExtension(fileName, MSDExtension);
        }
    }
}
