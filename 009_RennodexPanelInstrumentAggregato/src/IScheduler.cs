/*
 * Declares the contract for a scheduler that runs analysis sequences. It covers starting, stopping
 * and pausing, tracking the current and calculated chromatograms, and connecting peripheral
 * devices. It also saves and loads its state through streams, and reports property changes through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.IO;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator;

public interface IScheduler : INotifyPropertyChanged
{
	string GetSchedulerFileName();
	void Start();
	void Stop();
	void Pause();
	ushort GetStatus();
	void SetCurrentChromatogram(int chromatogramId, IAnalysisPackage package);
	void ChromatogramCalculated(string project, int chromatogramId);
	bool GetIsActive();
	/// <summary>
	/// True while the schedule is running an analysis sequence; the panel is not closed meanwhile.
	/// </summary>
	bool IsBusy { get; }
	void ConnectDevices();
	void DisconnectDevices();
	string[] GetActiveProjects();
	IPeripheralDevice[] GetPeripheralDevices();
	IPeripheralDevice[] GetAllPeripheralDevices();
	void DeleteInstrumentMethod(InstrumentMethod existing);
	bool Save(Stream stream);
	bool Load(Stream stream);
}
