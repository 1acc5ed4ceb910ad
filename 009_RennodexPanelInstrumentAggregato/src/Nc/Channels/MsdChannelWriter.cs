/*
 * Writes one channel's X and Y series as doubles into two files under a per-channel folder of the
 * storage folder, named by the channel id. Each Write call receives the whole series so far and
 * appends only the part beyond what its stream already holds. It then flushes and records the
 * stream's byte position. Compose and Relax do nothing, and Dispose closes both streams.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.A4MSD.Data.StoreUtils;
using StoreUtils = Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels
{
	public class MsdChannelWriter : IChannelWriter, IDisposable
	{
        private readonly string _fileNameY;
        private readonly string _fileNameX;
        private readonly int _dataItemSize;
        private readonly FileStream _xStream;
        private readonly FileStream _yStream;

        public MsdChannelWriter(MsdSessionChannel channel, string storageFolder)
		{
			var channelFolder=Path.Combine(storageFolder,ChromatogramWrapper.ChannelsFolderName, channel.Id);
			Directory.CreateDirectory(channelFolder);
			_fileNameY = Path.Combine(channelFolder, ChromatogramWrapper.ChannelYDataFileName);
			_fileNameX = Path.Combine(channelFolder, ChromatogramWrapper.ChannelXDataFileName);
			// FileMode.Create truncates files left from an earlier run, and FileShare.Read lets
			// other readers open the files while they are being written.
			_xStream =new FileStream(_fileNameX,FileMode.Create,FileAccess.Write, FileShare.Read); 
			_yStream =new FileStream(_fileNameY,FileMode.Create,FileAccess.Write, FileShare.Read);
			var format = channel.Info.DataFormat;
			_dataItemSize = format == ChannelDataFormat.Double ? 8 : 4;
			Channel = channel;
		}
		public void Dispose()
		{
			_xStream.Dispose();
			_yStream.Dispose();
		}


		public void WriteY(double[] data)
		{
            // The stream position in doubles is the count already written. E.g. at byte 80 (10
            // doubles), a 14-item array writes only its last 4 items; an array no longer than 10
            // writes nothing.
            var skipData = data.Skip((int)_yStream.Position/sizeof(double)).ToArray();
			if (skipData.Length > 0)
			{
				foreach (var d in skipData)
				{
					StoreUtils.Helper.WriteDouble(_yStream, d);
				}

				_yStream.Flush();
			}

			// Position holds the byte position of whichever stream was written last, so X and Y
			// calls overwrite each other's value.
			Position = (int)_yStream.Position;
		}

		public void WriteX(double[] data)
		{
            var skipData = data.Skip((int)_xStream.Position/sizeof(double)).ToArray();

			if (skipData.Length > 0)
			{
				foreach (var d in skipData)
				{
					StoreUtils.Helper.WriteDouble(_xStream, d);
				}

				_xStream.Flush();
			}

			Position = (int)_xStream.Position;
		}

		public ISessionChannel Channel { get; set; }
		public void Compose(double analysisTime)
		{
		}

		public void Relax()
		{
		}

		public string FileNameY => _fileNameY;

        public string FileNameX => _fileNameX;

        public int Position { get; set; }

        
	}
}
