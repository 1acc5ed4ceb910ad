/*
 * Holds one channel with its X and Y samples, plus file paths that ChromatogramWrapper.Load fills
 * in after deserializing Channel.channel. The paths and streams are marked JsonIgnore, so
 * System.Text.Json skips them. OpenRead must run before ReadX or ReadY, and Dispose closes both
 * streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using Analytic4.Model;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public class ChromatogramChannelWrapper: IDisposable
    {
	    public A4Channel Channel { get; set; }

	    public double[] SamplesDataY { get; set; }
	    
	    public double[] SamplesDataX { get; set; }


	    [JsonIgnore]
	    public string DataFileX { get; internal set; }

	    [JsonIgnore]
	    public string DataFileY { get; internal set; }

	    [JsonIgnore]
	    public string ChannelFile { get; internal set; }

	    [JsonIgnore]
	    public FileStream XStream { get; private set; }
	    
	    [JsonIgnore]
	    public FileStream YStream { get; private set; }

	    /// <summary>
	    /// Opens only the streams that are not yet open, so a second call does nothing.
	    /// FileShare.ReadWrite lets another writer keep the files open.
	    /// </summary>
	    public void OpenRead()
	    {
		    if (YStream == null)
			    YStream = new FileStream(DataFileY, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		    if (XStream == null)
			    XStream = new FileStream(DataFileX, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
	    }

	    public A4Channel RefreshChannelData()
	    {
		    // Rereads the channel file. If that fails it returns a new empty A4Channel and leaves
		    // Channel unchanged.
		    var fromDisk = JavaSerializerLocal.DeserializeFromFile<ChromatogramChannelWrapper>(ChannelFile, true);
		    if (fromDisk == null)
			    return new A4Channel();
		    Channel = fromDisk.Channel;
		    return Channel;
	    }

	    public double[] ReadX(int offset) => ReadData(offset, XStream);
	    public double[] ReadY(int offset) => ReadData(offset, YStream);

	    private double[] ReadData(int offset, Stream stream)
	    {
		    // The offset counts doubles, not bytes. For example, offset 3 starts at byte 24, and
		    // reading runs to the end of the stream.
		    stream.Position = offset * sizeof(double);
		    var buffer = new byte[sizeof(double)];
		    var data = new List<double>();
		    while (stream.Position < stream.Length)
		    {
			    stream.Read(buffer, 0, buffer.Length);
			    data.Add(BitConverter.ToDouble(buffer));
		    }

		    return data.ToArray();
	    }

	    public void Dispose()
	    {
		    YStream?.Dispose();
		    XStream?.Dispose();
	    }
    }
}
