using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MSD.Model.Mode;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Channels;

/// <summary>
/// Data on the specific analytic unit channel
/// </summary>
public interface IChannelInfo
{
	string Name { get; }
	double Frequency { get; }
	double ActualFrequency { get; set; }
	ChannelDataFormat DataFormat { get; }
	bool Integrable { get; }
	/// <summary>
	/// Analytic unit channel start time
	/// </summary>
	double StartTime { get; }
	/// <summary>
	/// First scan
	/// </summary>
	double StartScan { get; }
	/// <summary>
	/// Last scan
	/// </summary>
	double EndScan { get; }
	/// <summary>
	/// Amount of data per scan
	/// </summary>
	int CountPerScan { get; }
	bool Is3D { get; }
	int Channel { get; }
	bool Marker { get; }
	/// <summary>
	/// Binding of channels
	/// </summary>
	FixChannel[] FixChannels { get; }
	bool IsInitialized { get; }
	/// <summary>
	/// Binding of additional channels
	/// </summary>
	string Adds { get; }
	string ShortId { get; }
	/// <summary>
	/// Response unit
	/// </summary>
	string ResponseUnit { get; }
}

/// <summary>
/// Writes one channel's data to files; FileNameY and FileNameX name the value and time series
/// files.
/// </summary>
public interface IChannelWriter : IDisposable
{
	ISessionChannel Channel { get; }
	void Compose(double analysisTime);
	void Relax();
	string FileNameY { get; }
	string FileNameX { get; }
	int Position { get; }
}

/// <summary>
/// A channel taking part in a session; Start receives the analysis time and the folder its files
/// are written to.
/// </summary>
public interface ISessionChannel : IIdentifiable<string>, IDisposable
{
	IChannelInfo Info { get; }
	IChannelWriter ChannelWriter { get; }
	void Start(double analysisTime, string storageFolder);
	void Stop();
}

/// <summary>
/// Declares Equals so implementations compare to channel objects by ChannelId.
/// </summary>
public interface ISessionChannelId
{
	string ChannelId { get; }
	bool Equals(object channel);
}

/// <summary>
/// Channel info for the mass-spectrometer detector, adding scan ranges and scan settings.
/// </summary>
public interface IMsdChannelInfo : IChannelInfo
{
	string ComponentId { get; }
	Analytic4.Model.A4MSRange[] Ranges { get; }
	MethodScanUi Scan { get; }
}
