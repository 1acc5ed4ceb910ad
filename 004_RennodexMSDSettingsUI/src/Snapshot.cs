/*
 * Captures an MSDSettings object by saving it into an in-memory stream when constructed, so
 * Restore can later load settings back from that saved data; Dispose closes the stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Windows;

namespace Rennodex.MSD.Settings.UI
{
	public class Snapshot: IDisposable
	{
		private Stream _stream = new MemoryStream();

		public Stream Stream
		{
            get { return _stream; }
            set { _stream = value; }
		}
		
		public Snapshot(MSDSettings obj)
		{
			obj.Save(_stream);
		}
		
		public MSDSettings Restore()
		{
			// Rewinds first because the save in the constructor left the position at the end of
			// the written data; this lets Restore be called more than once.
			_stream.Position = 0;
			return MSDSettings.Load(_stream);
		}

		public void Dispose()
		{
			_stream.Close();
		}
	}
}
