/*
 * Turns an MRM method into chromatogram channels, one per component mass. The constructor
 * precomputes every channel and stores it under a packed component and mass key. Process then
 * routes each centroid scan by its id to the channels of the components that own it. Each such
 * scan adds one summed point to its channel. ChannelCreated is raised when a channel gets its
 * first point. The full X and Y arrays are then rewritten through the channel's session writer.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Analytic4.Model;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.Converter.Logger;
using Rennodex.Panel.MSD;
using Rennodex.Panel.MSD.Model.MRM;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Range = Rennodex.Panel.MSD.Range;

namespace Rennodex.Panel.Instrument.Aggregator.MsdQ3
{
  /// <summary>
  /// One trace for a single mass of a single MRM component; ScanIds records which scans fed it.
  /// </summary>
  class MsdQ3Channel : MSDChannel
  {
    public MsdQ3Channel()
    {
      ScanIds = new HashSet<uint>();
    }
    public string ComponentName { get; set; }
    public double Mass { get; set; }
    public double PreMass { get; set; }
    public uint ComponentIndex { get; set; }
    public uint MassNumber { get; set; }
    public MsdSessionChannel SessionChannel { get; set; }
    public bool IsQ3 { get; set; }
    public double Energy { get; set; }
  }
  class MsdQ3TicChannel : MSDChannel
  {
    public MsdQ3TicChannel()
    {
      ScanIds = new HashSet<uint>();
    }
    public MsdSessionChannel SessionChannel { get; set; }
  }

  class MsdQ3ChannelBuilder
  {
    public event System.Action<MsdQ3Channel> ChannelCreated;
    public event System.Action<MsdQ3TicChannel> TicChannelCreated;
    readonly MrmWritable _mrmWritable;
    private MSDPanelComponents _msdQ3;
    private MsdQ3TicChannel _ticChannel;


    public MsdQ3ChannelBuilder(MrmWritable mrmWritable)
    {
      _mrmWritable = mrmWritable;
      CreateChannels();
    }

    void CreateChannels()
    {
      _msdQ3 = new MSDPanelComponents {q3 = _mrmWritable.IsQ3};
      var panelComponents = new List<MSDPanelComponent>();
      foreach (MrmWritableComponent mrmWritableComponent in _mrmWritable.Components)
      {
        panelComponents.Add(new MSDPanelComponent
        {
          name = mrmWritableComponent.Name,
          masses = mrmWritableComponent.Scans.GroupBy(s => s.MassNumber).Select(sc => sc.FirstOrDefault()?.Masses ?? new Range()).Select(r => (r.Max + r.Min) / 2).ToArray(),
          precursors = _msdQ3.q3 ? mrmWritableComponent.Scans.GroupBy(s => s.MassNumber).Select(sc => sc.FirstOrDefault()?.Precursors ?? new Range()).Select(r => (r.Max + r.Min) / 2).ToArray() : null,
          energy = mrmWritableComponent.Scans.GroupBy(s => s.MassNumber).Select(sc => sc.FirstOrDefault()?.CollisionEnergy ?? 0.0).ToArray(),
          time = mrmWritableComponent.RetentionTime,
          window = mrmWritableComponent.WindowWidth
        });
      }

      _msdQ3.components = panelComponents.ToArray();
      for (uint componentIndex = 0; componentIndex < _msdQ3.components.Length; componentIndex++)
      {
        MSDPanelComponent component = _msdQ3.components[componentIndex];
        for (uint massNumber = 0; massNumber < component.masses.Length; massNumber++)
        {
          double mass = component.masses[massNumber];
          // Outside Q3 mode precursors is null, so the precursor mass is 0.
          double premass = component.precursors != null ? component.precursors[massNumber] : 0;
          double energy = component.energy[massNumber];
          // The key puts the component index in the high 16 bits and the mass number in the low
          // ones. E.g. component 2 and mass 3 give 0x20003. The Id adds 0x40000000, giving
          // 0x40020003. Keys stay unique only while mass numbers are below 65536.
          _channels[(componentIndex << 16) | massNumber] = new MsdQ3Channel
          {
            IsQ3 = _mrmWritable.IsQ3,
            ComponentName = component.name,
            Name = $"{component.name} {mass}",
            ComponentIndex = componentIndex,
            MassNumber = massNumber,
            Mass = mass,
            PreMass = premass,
            Energy = energy,
            Id = (int)(0x40000000 | (componentIndex << 16) | (massNumber))
          };
        }
      }
    }

    /// <summary>
    /// Filled once by CreateChannels and read by Process.
    /// </summary>
    internal readonly ConcurrentDictionary<uint, MsdQ3Channel> _channels = new ConcurrentDictionary<uint, MsdQ3Channel>();

    public CentroidScan Process(CentroidScan scan)
    {
      // Fake scans are dropped by returning null.
      if (_mrmWritable.IsFakeScan(scan.Id))
      {
        EventsLogger.Debug(this, $"FAKE scan {scan.Id}");
        return null;
      }

      List<MrmWritableComponent> components = _mrmWritable[scan.Id];
      // A scan that no component owns is handed back unchanged; consumed scans make Process return
      // null.
      if (components == null)
        return scan;
      foreach (MrmWritableComponent component in components)
      {
        MrmWritableScan find = component.Scans.FirstOrDefault(s => s.Id == scan.Id);
        // Keys were built from component positions, so this lookup needs component.Id to equal
        // that position; an absent key throws KeyNotFoundException.
        MsdQ3Channel channel = _channels[(uint)((component.Id << 16) | find.MassNumber)];
        // A null Y marks a channel that has not received its first point yet.
        if (channel.Y == null)
        {
          channel.StartTime = scan.BeginTime / 60.0;
          channel.Y = new List<double>();
          channel.X = new List<double>();
          ChannelCreated?.Invoke(channel);
        }
        // Each point is the sum of the scan's intensities, or 0 for an empty scan; X is BeginTime
        // divided by 60, e.g. 90 gives 1.5.
        channel.Y.Add(scan.ArY.Length != 0 ? scan.ArY.Sum() : 0);
        channel.X.Add(scan.BeginTime / 60.0);
        channel.EndTime = scan.BeginTime / 60.0;
        channel.ScanIds.Add(scan.Id);
        // CorrectFreq runs only once the channel spans a positive time, that is, from a later
        // second point onward.
        if (channel.StartTime < channel.EndTime)
        {
          channel.CorrectFreq();
        }
        // SessionChannel is not set in this class and must hold an MsdChannelWriter by now, or the
        // cast throws; ChannelCreated fires just before a new channel's first write. The whole
        // arrays are rewritten on every scan.
        MsdChannelWriter channelWriter = (MsdChannelWriter)channel.SessionChannel.ChannelWriter;
        channelWriter.WriteY(channel.Y.ToArray());
        channelWriter.WriteX(channel.X.ToArray());
      }
      return null;
    }
  }
}
