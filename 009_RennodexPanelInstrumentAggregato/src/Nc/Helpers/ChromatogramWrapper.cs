/*
 * Keeps a chromatogram on disk as a folder named by Id under
 * ChromatogramUploader.ChromatogramsFolder. The folder holds the instrument method bytes, the
 * serialized injection data, the metadata, and a Channels subfolder with one folder per channel
 * original id containing Channel.channel and raw Data_X/Data_Y doubles. Load rebuilds a wrapper
 * from such a folder at the parts selected by the level flags. Save writes the method,
 * chromatogram, metadata and channel files, but not the Data_X/Data_Y files. The metadata stream
 * stays open between saves until Dispose, and Delete disposes before removing the folder with
 * retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
	public class ChromatogramWrapper : IDisposable
	{
		public static string ChromatogramFileName = "Chromatogram.data";

		public static string MetadataFileName = "Metadata.data";

		public static string InstrumentMethodFileName = "InstrumentMethod.data"; 
		
		public static string ChannelsFolderName = "Channels";
		
		public static string ChannelExtension = ".channel";
		
		public static string ChannelDataExtension = ".data";
		
		/// <summary>
		/// Static initializers run in textual order, so ChannelExtension is already set here. This
		/// evaluates to "Data_Y.channel".
		/// </summary>
		public static string ChannelYDataFileName = $"Data_Y{ChannelExtension}";
		
		public static string ChannelXDataFileName = $"Data_X{ChannelExtension}";
		
		public static string ChannelFileName = $"Channel{ChannelExtension}";
		
		/// <summary>
		/// A new wrapper carries injection id -1 until Load or a caller replaces Chromatogram.
		/// </summary>
		public A4InjectionData Chromatogram { get; set; } = new A4InjectionData
		{
			id = -1
		};

		public List<ChromatogramChannelWrapper> Channels { get; } = new List<ChromatogramChannelWrapper>();

		public ChromatogramMetadata Metadata { get; set; } = new ChromatogramMetadata();

		public byte[] InstrumentMethod { get; set; } = Array.Empty<byte>();

		public string Id
		{
			get => _id;
			set => _id = value;
		}

		public string ChromatogramPath { get; private set; }

		public static ChromatogramWrapper Load(string path, ChromatogramLoadLevels level)
		{
			// Id is taken from the folder's last path segment. Save, Delete and GetDir later
			// recombine it with ChromatogramsFolder rather than reusing this path.
			var result = new ChromatogramWrapper {Id = Path.GetFileName(path), ChromatogramPath = path};
			if (level.HasFlag(ChromatogramLoadLevels.Chromatogram))
			{
				var imf = Path.Combine(path, InstrumentMethodFileName);
				// The method file is optional; without it InstrumentMethod stays an empty array.
				if (File.Exists(imf))
				{
					using (var fs = new FileStream(imf, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						result.InstrumentMethod = new byte[fs.Length];
						fs.Read(result.InstrumentMethod, 0, result.InstrumentMethod.Length);
					}
				}
			}
			
			if (level.HasFlag(ChromatogramLoadLevels.Chromatogram))
			{
				var cf = Path.Combine(path, ChromatogramFileName);
				// Without Chromatogram.data the whole load returns null, even when only other
				// levels were also requested.
				if (!File.Exists(cf))
					return null;
				var chromatogramData = JavaSerializerLocal.DeserializeFromFile<A4InjectionData>(cf);
				result.Chromatogram = chromatogramData;
			}
			
			if (level.HasFlag(ChromatogramLoadLevels.Metadata))
			{
				var mf = Path.Combine(path, MetadataFileName);
				if (File.Exists(mf))
					result.Metadata = JavaSerializerLocal.DeserializeFromFile<ChromatogramMetadata>(mf, true) ??
					                  new ChromatogramMetadata();
			}
				
			if (level.HasFlag(ChromatogramLoadLevels.Channels))
			{
				var chFolder = Path.Combine(path, ChannelsFolderName);
				if (Directory.Exists(chFolder))
				{
					// Channel folders lacking Channel.channel, with an unreadable one, or lacking
					// Data_Y are skipped. Data_X is optional.
					Directory.EnumerateDirectories(chFolder).ProcessAll(channelDir =>
					{
						var chFileName = Path.Combine(channelDir, ChannelFileName);
						if (File.Exists(chFileName))
						{
							var channel = JavaSerializerLocal.DeserializeFromFile<ChromatogramChannelWrapper>(chFileName, true);
							if (channel == null)
								return;
							channel.ChannelFile = chFileName;
							channel.DataFileY = Path.Combine(channelDir, ChannelYDataFileName);
							channel.DataFileX = Path.Combine(channelDir, ChannelXDataFileName);
							if (!File.Exists(channel.DataFileY))
								return;
							LoadSamplesData(channel.DataFileY, doubles => channel.SamplesDataY = doubles);
							if (File.Exists(channel.DataFileX))
								LoadSamplesData(channel.DataFileX, doubles => channel.SamplesDataX = doubles);
							result.Channels.Add(channel);
						}
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the file eight bytes at a time, one double each, so a 24-byte file gives three
		/// samples.
		/// </summary>
		private static void LoadSamplesData(string fileName, Action<double[]> assignSamples)
		{
			using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var data = new List<double>();
				var buffer = new byte[sizeof(double)];
				while (fs.Position < fs.Length)
				{
					fs.Read(buffer, 0, buffer.Length);
					data.Add(BitConverter.ToDouble(buffer));
				}

				assignSamples(data.ToArray());
			}
		}

		public string Save()
		{
			// The lock keeps concurrent Save calls on one wrapper from interleaving writes to the
			// same files.
			lock (_syncSave)
			{
				var dirName = GetDir();
				Directory.CreateDirectory(dirName);
				ChromatogramPath = dirName;
			
				using (var cmf = new FileStream(Path.Combine(dirName, InstrumentMethodFileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					cmf.Write(InstrumentMethod);
					// JavaSerializerLocal retries a failed write after 200 ms waits and rethrows
					// the last failure.
					JavaSerializerLocal.SerializeToFile(Chromatogram, Path.Combine(dirName, ChromatogramFileName), 10);
					
					// The metadata stream is created once with FileShare.None, so Metadata.data
					// stays locked against other openers until Dispose. Later saves truncate and
					// rewrite it through the same stream.
					if (_metadataStream == null)
					{
						_metadataStream = new FileStream(Path.Combine(dirName, MetadataFileName), FileMode.Create, FileAccess.Write,
							FileShare.None);
					}

					_metadataStream.SetLength(0);
					JavaSerializer.SerializeToStream(Metadata, _metadataStream);
					_metadataStream.Flush();
					
					var chFolder = Path.Combine(dirName, ChannelsFolderName);
					Directory.CreateDirectory(chFolder);

					foreach (var ch in Channels)
					{
						// Channel folders are named by original_id, so two channels with the same
						// original id write to the same folder and the later one wins.
						var chDir = Path.Combine(chFolder, ch.Channel.info.original_id);
						Directory.CreateDirectory(chDir);
						JavaSerializerLocal.SerializeToFile(ch, Path.Combine(chDir, ChannelFileName), 10);
					}

					return dirName;
				}
			}
		}
		
		public void OpenToRead()
		{
			Channels.ProcessAll(ch => ch.OpenRead());
		}
		
		public bool Delete()
		{
			// Disposing first releases the metadata and channel streams, which would otherwise
			// hold files in the folder open.
			Dispose();
			var dirName = GetDir();
			var attemptCount = 1;
			// Tries up to DeleteAttempts times with 200 ms between attempts. A folder that does
			// not exist counts as success, and after the last failure the error is logged and
			// false is returned.
			while (true)
			{
				try
				{
					if (Directory.Exists(dirName))
					{
						// The info message is logged only on the first attempt, not on retries.
						if (attemptCount == 1)
							EventsLogger.Info(this, "Удаляю файлы хроматограммы ID={0} DIR={1}", Chromatogram.id, Id);
						Directory.Delete(dirName, true);
					}
					return true;
				}
				catch (Exception) when (attemptCount < DeleteAttempts)
				{
					System.Threading.Thread.Sleep(200);
				}
				catch (Exception exc)
				{
					EventsLogger.Error(this, exc, "{23898179-C069-4B72-8E4F-6EF375D44340}");
					return false;
				}
				attemptCount++;
			}
		}
		
		internal string GetDir()
		{
			// The folder depends on Id, so changing Id after a Save points Save and Delete at a
			// different folder.
			return Path.Combine(ChromatogramUploader.ChromatogramsFolder, Id);
		}

		public void Dispose()
		{
			if (_metadataStream != null)
			{
				_metadataStream.Dispose();
				_metadataStream = null;
			}
			
			// Closes each channel's X and Y streams opened by OpenToRead.
			Channels.ProcessAll(ch => ch.Dispose());
		}

		private readonly object _syncSave = new object();
		
		private const int DeleteAttempts = 5;

		private Stream _metadataStream;
		private string _id = Guid.NewGuid().ToString("N");
	}
}
