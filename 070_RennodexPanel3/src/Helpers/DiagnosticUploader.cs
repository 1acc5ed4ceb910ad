/*
 * Sends one profile's gzip diagnostic files to the service client, and deletes each file the
 * service accepts. It walks DiagnosticDirectory/profileId/<channel>, needs a channel.met metadata
 * file in each channel, and reads every *.gz file whole before passing it to WriteDiagnosticEx.
 * The constructor runs one upload at once, and IsUploading makes an overlapping call return
 * without doing anything.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Communication;

namespace Rennodex.Panel3.Helpers
{
    public class DiagnosticUploader : IDisposable
    {
        private readonly string _profileId;
        /// <summary>
        /// Folder of this instance's profile.
        /// </summary>
        private readonly string _profileDir;

        public DiagnosticUploader(string profileId)
        {
            _profileId = profileId;
            _profileDir = Path.Combine(DiagnosticWriterEx.DiagnosticDirectory, profileId);
            // Runs synchronously, so construction blocks until the upload finishes or is skipped.
            Upload();
        }

        private void Work(object state)
        {
            Upload();
        }

        public void Dispose()
        {
        }

        public bool IsUploading { get; set; }

        public void Upload()
        {
            // A call made while another upload is running returns at once.
            if (IsUploading)
                return;

            IsUploading = true;
            try
            {
                // This early return still clears the flag in finally. Without a connection, the
                // files stay for a later call.
                if (ServiceClient.Instance == null || !ServiceClient.Instance.IsConnected)
                    return;

                if (!Directory.Exists(_profileDir))
                    return;

                var dirs = Directory.EnumerateDirectories(_profileDir);
                foreach (var channelDir in dirs)
                {
                    // A channel directory may vanish between the enumeration and this check.
                    if (!Directory.Exists(channelDir))
                        continue;

                    var metaFile = Path.Combine(channelDir, "channel.met");
                    // Channels without metadata are skipped, and their files are left in place.
                    if (!File.Exists(metaFile))
                        continue;

                    var files = Directory.EnumerateFiles(channelDir, "*.gz").ToArray();
                    if (files.Length < 1)
                        continue;

                    // Read once per channel and sent with each file. An exception here is outside
                    // the per-file try, so it leaves Upload.
                    var metaData = Serializer.JsonDeserializeFromFile<DiagnosticChannelMetaData>(metaFile);
                    foreach (var file in files)
                    {
                        try
                        {
                            byte[] bytes;
                            // ReadWrite sharing lets this open a file that another writer still
                            // holds open.
                            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                bytes = new byte[stream.Length];
                                stream.Read(bytes);
                            }

                            var done = ServiceClient.Instance.WriteDiagnosticEx(_profileId, metaData, Path.GetFileName(file), bytes);
                            // A file the service does not accept is kept, so the next call tries
                            // it again.
                            if (!done)
                                continue;

                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            // A failure is logged for that file, and the loop goes on with the
                            // rest.
                            EventsLogger.Error(this, e,"{8375046a-5b07-4a56-883c-e4e50ff7d8d3}");
                        }
                    }
                }
            }
            finally
            {
                IsUploading = false;
            }
        }
    }
}
