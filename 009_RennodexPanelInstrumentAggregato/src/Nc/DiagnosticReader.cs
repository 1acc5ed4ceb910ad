/*
 * Rebuilds a profile's diagnostic channels from the gzip archives whose file-name timestamps fall
 * in a date range. Archives are processed oldest first. Each is decompressed to a temp file, its
 * metadata header is read, and then its sample records follow. Samples are appended to one channel
 * per parameter id across archives, and shorter channels are padded with zeros to equal length. A
 * missing folder returns null, and an outer failure returns an empty array.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class DiagnosticReader
	{
		readonly string _profile;
		public DiagnosticReader(string profileId)
		{
			_profile = profileId;
		}

		public IEnumerable<DiagnosticChannel> GetChannels(DateTime startDate, DateTime stopDate)
		{
			try
			{
				var directory = DiagnosticWriter.GetDiagnosticFolder(_profile);
				if (!Directory.Exists(directory)) return null;

				// A name like "X.diag.gz" loses ".diag" and then its extension, leaving X for
				// GetDate. A name that does not parse throws here, and the outer catch turns that
				// into an empty result.
				var files = Directory.EnumerateFiles(directory, "*.gz")
					.Select(f => new { f, d = GetDate(Path.GetFileNameWithoutExtension(f.Replace(".diag", ""))) })
					.OrderBy(f => f.d)
					.Where(f => f.d >= startDate && f.d <= stopDate)
					.ToArray();

				EventsLogger.Debug(nameof(DiagnosticReader), "Files: " + string.Join(";", files.Select(f => Path.GetFileName(f.f))));

				var channels = new Dictionary<string, DiagnosticChannel>();
				var date = DateTime.Now;

				foreach (var arch in files)
				{
					var stream = Decompress(arch.f);
					try
					{
						var metaData = stream.JsonDeserializeFromStream<DiagnosticMetadata>();

						// Padding for a time gap runs only when this archive's stop is later than
						// the previous archive's stop. Before the first archive, date holds the
						// current time.
						if (metaData.Stop > date)
						{
							channels.Values.ProcessAll(channel =>
							{
								// The gap is measured from the channel's last stop to this
								// archive's start. For a 2-second gap at frequency 10, the loop
								// adds 20 zeros.
								var diff = metaData.Start - channel.Stop;
								var val = diff.TotalSeconds * channel.Frequency;
								for (int i = 0; i < val; i++) channel.Samples.Add(0);
							});
						}
						date = metaData.Stop;

						// Maps this archive's numeric parameter keys to channels, because the keys
						// in the sample records refer only to the current archive's metadata.
						var readedParams = new Dictionary<int, DiagnosticChannel>();
						foreach (var kv in metaData.ParamsMetadata.Items)
						{
							if (!channels.TryGetValue(kv.Value.Id, out var channel))
							{
								channels[kv.Value.Id] = channel = new DiagnosticChannel();
								channel.Frequency = kv.Value.Frequency;
								channel.Id = kv.Value.Id;
								channel.ParamName = kv.Value.ParamName;
								channel.DeviceName = kv.Value.DeviceName;
								channel.DeviceNumber = kv.Value.DeviceNumber;
								channel.InstrumentName = kv.Value.InstrumentName;

								channel.Start = metaData.Start;
								channel.Stop = metaData.Stop;
							}
							readedParams[kv.Key] = channel;
						}

						// Sample records begin at a fixed offset of 1,024,000 bytes. Each record
						// is a UInt16 channel number followed by a double, 10 bytes in all.
						stream.Position = 1024 * 1000;
						while (stream.Position < stream.Length)
						{
							var nomer = stream.ReadUInt16(true);
							var value = stream.ReadDouble(true);
							if (double.IsNaN(value) || double.IsInfinity(value) || double.IsNegativeInfinity(value)) value = 0;

							// A number missing from this archive's metadata throws. That abandons
							// the rest of the archive, keeping samples already added, and is
							// logged.
							var channel = readedParams[nomer];
							channel.Samples.Add(value);
						}

						// After each archive, every channel is padded with zeros up to the longest
						// channel, so all channels stay index-aligned.
						var maxCount = channels.Values.Max(ch => ch.Samples.Count);

						foreach (var channel in channels.Values)
						{
							if (channel.Stop < metaData.Stop)
							{
								channel.Stop = metaData.Stop;
							}
							while (channel.Samples.Count < maxCount)
							{
								channel.Samples.Add(0);
							}
						}
					}
					catch (Exception ex)
					{
						EventsLogger.Error(this, ex, "{5e80604b-9845-4d2b-812b-825232dd4c0a}");
					}
					finally
					{
						// The temp file is removed even if reading fails. Decompress named it, and
						// stream.Name gives its path.
						try
						{
							stream.Dispose();
							File.Delete(stream.Name);
						}
						catch (Exception ex)
						{
							EventsLogger.Error(this, ex, "{2fcfe179-20e7-4a63-9924-91e1e6345b21}");
						}
					}
				}

				return channels.Values;
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex, "{e5c70908-23f6-4654-925b-7bd1f5ec4b33}");
			}

			return Array.Empty<DiagnosticChannel>();
		}

		private static FileStream Decompress(string fileName)
		{
			// The temp file goes next to the archive under a random name. The caller owns the
			// returned stream, positioned at 0, and deletes the file.
			var tempPath = Path.Combine(Path.GetDirectoryName(fileName), Guid.NewGuid().ToString("N") + ".tmp");

			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				using (var gStream = new GZipStream(fileStream, CompressionMode.Decompress))
				{
					var output = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
					var buff = new byte[1024];
					int lenght = 0;
					while ((lenght = gStream.Read(buff, 0, buff.Length)) > 0)
					{
						output.Write(buff, 0, lenght);
					}
					output.Position = 0;
					return output;
				}
			}
		}

		private static DateTime GetDate(string source)
		{
			// The parse is exact and culture-invariant, so any other name format throws.
			return DateTime.ParseExact(source, "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
		}
	}
}
