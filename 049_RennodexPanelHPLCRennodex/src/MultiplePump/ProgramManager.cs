/*
 * Keeps the step programs of two devices, with indices 0 and 1, in step between flat lists of
 * numbers and per-step packets. Incoming packets raise Updated; the handlers store each step into
 * a per-device, per-mode list sized to the packet's StepCount and then announce a property change.
 * Setting BinaryGradientProgram, ExtSwitchProgramI or ExtSwitchProgramII rebuilds the matching
 * lists from groups of four numbers, renumbers the steps and raises NeedSendPackets with the
 * device index. The gradient program spans both devices, while each switch program belongs to one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

public class ProgramManager : NotifyPropertyChanged
{
    #region init

    public ProgramManager(Pump.ModeIPacket mode1Packet1, Pump.ModeIIPacket mode2Packet1, Pump.ModeIIIPacket mode3Packet1, 
        Pump.ModeIPacket mode1Packet2, Pump.ModeIIPacket mode2Packet2, Pump.ModeIIIPacket mode3Packet2)
    {
        _mode1Packet1 = mode1Packet1;
        _mode2Packet1 = mode2Packet1;
        _mode3Packet1 = mode3Packet1;
        _mode1Packet2 = mode1Packet2;
        _mode2Packet2 = mode2Packet2;
        _mode3Packet2 = mode3Packet2;

        mode1Packet1.Updated += Mode1PacketUpdated;
        mode2Packet1.Updated += Mode2PacketUpdated;
        mode3Packet1.Updated += Mode3PacketUpdated;
        
        mode1Packet2.Updated += Mode1PacketUpdated;
        mode2Packet2.Updated += Mode2PacketUpdated;
        mode3Packet2.Updated += Mode3PacketUpdated;
    }

    #endregion

    #region Events

    /// <summary>
    /// Ignores anything but a ModeIIIPacket with at least one step. The per-device list is trimmed,
    /// or padded with blank packets, to exactly StepCount. The step is then copied into slot
    /// StepNumber, which must be below StepCount or the indexer throws. Example: StepCount 3 and
    /// StepNumber 1 on an empty list adds three packets and fills the second.
    /// </summary>
    private void Mode3PacketUpdated(object sender, EventArgs e)
    {
        if (!(sender is Pump.ModeIIIPacket packet) || packet.StepCount == 0) return;
        // Any sender other than the first device's packet is treated as the second device's.
        var packets = sender == _mode3Packet1 ? _mode3Packets1 : _mode3Packets2;
        while (packet.StepCount < packets.Count) packets.RemoveAt(packets.Count - 1);
        while (packet.StepCount > packets.Count) packets.Add(new Pump.ModeIIIPacket());
        var target = packets[packet.StepNumber];
        // The target is a separate packet filled through serialization, so the stored step is a
        // distinct object from the live packet.
        packet.Copy(target);
        RaisePropertyChanged(nameof(BinaryGradientProgram));
    }

    /// <summary>
    /// Same pattern for switch steps; both switch programs are announced because the sender may be
    /// either device.
    /// </summary>
    private void Mode2PacketUpdated(object sender, EventArgs e)
    {
        if (!(sender is Pump.ModeIIPacket packet) || packet.StepCount == 0) return;
        var packets = sender == _mode2Packet1 ? _mode2Packets1 : _mode2Packets2;
        while (packet.StepCount < packets.Count) packets.RemoveAt(packets.Count - 1);
        while (packet.StepCount > packets.Count) packets.Add(new Pump.ModeIIPacket());
        var target = packets[packet.StepNumber];
        packet.Copy(target);
        RaisePropertyChanged(nameof(ExtSwitchProgramI), nameof(ExtSwitchProgramII));
    }

    /// <summary>
    /// Same pattern for gradient steps; the gradient program pairs both devices' lists, so either
    /// device's update refreshes it.
    /// </summary>
    private void Mode1PacketUpdated(object sender, EventArgs e)
    {
        if (!(sender is Pump.ModeIPacket packet) || packet.StepCount == 0) return;
        var packets = sender == _mode1Packet1 ? _mode1Packets1 : _mode1Packets2;
        while (packet.StepCount < packets.Count) packets.RemoveAt(packets.Count - 1);
        while (packet.StepCount > packets.Count) packets.Add(new Pump.ModeIPacket());
        var target = packets[packet.StepNumber];
        packet.Copy(target);
        RaisePropertyChanged(nameof(BinaryGradientProgram));
    }

    #endregion

    #region Binary program

    private readonly Pump.ModeIPacket _mode1Packet1;

    private readonly Pump.ModeIIPacket _mode2Packet1;

    private readonly Pump.ModeIIIPacket _mode3Packet1;

    private readonly List<Pump.ModeIPacket> _mode1Packets1 = new();
    
    private readonly List<Pump.ModeIIPacket> _mode2Packets1 = new();
    
    private readonly List<Pump.ModeIIIPacket> _mode3Packets1 = new();

    [AssignedParameter(Alias = nameof(BinaryGradientProgram))]
    public List<double> BinaryGradientProgram
    {
        // Emits four numbers per step, pairing the two devices' steps by index up to the shorter
        // list: the first device's time, the total flow, and each device's percentage of that
        // total. Example: flows 0.3 and 0.7 give 1.0, 30 and 70. A zero total gives 0 for both
        // shares instead of dividing by zero.
        get
        {
            var res = new List<double>();
            for (var i = 0; i < Math.Min(_mode1Packets1.Count, _mode1Packets2.Count); i++)
            {
                var p1 = _mode1Packets1[i];
                var p2 = _mode1Packets2[i];
                res.Add(p1.Time);
                var f = p1.Flow + p2.Flow;
                res.Add(f);
                res.Add(f == 0 ? 0 : p1.Flow * 100 / f);
                res.Add(f == 0 ? 0 : p2.Flow * 100 / f);
            }
            return res.ToList();
        }
        set
        {
            // Both device lists are resized to count / 4 steps, so a trailing group of fewer than
            // four numbers is dropped.
            var count = value.Count;
            // The first step's time is forced to 0, and this writes into the caller's list.
            if (count > 0 && Math.Abs(value[0] - 0) > float.Epsilon) value[0] = 0;
            while (count / 4 > _mode1Packets1.Count) _mode1Packets1.Add(new Pump.ModeIPacket());
            while (count / 4 > _mode1Packets2.Count) _mode1Packets2.Add(new Pump.ModeIPacket());
            while (count / 4 < _mode1Packets1.Count) _mode1Packets1.RemoveAt(_mode1Packets1.Count - 1);
            while (count / 4 < _mode1Packets2.Count) _mode1Packets2.RemoveAt(_mode1Packets2.Count - 1);
            var f = .0;
            for (var i = 0; i + 3 < value.Count; i += 4)
            {
                var n = i / 4;
                if (count > i)
                {
                    _mode1Packets1[n].Time = value[i];
                    _mode1Packets2[n].Time = value[i];
                }

                if (count > i + 1)
                {
                    f = value[i + 1];
                }

                if (count > i + 2)
                {
                    // Percentages are cast to byte, which drops any fraction, and the flows below
                    // use that truncated value.
                    _mode1Packets1[n].A = (byte)value[i + 2];
                }

                if (count > i + 3)
                {
                    _mode1Packets2[n].A = (byte)value[i + 3];
                    // Each device's flow is its share of the total: a total of 2.0 with shares 25
                    // and 75 gives 0.5 and 1.5. B, C and D are cleared, so only A carries a share.
                    _mode1Packets1[n].Flow = f * _mode1Packets1[n].A / 100;
                    _mode1Packets2[n].Flow = f * _mode1Packets2[n].A / 100;
                    _mode1Packets1[n].B = 0;
                    _mode1Packets1[n].C = 0;
                    _mode1Packets1[n].D = 0;
                    _mode1Packets2[n].B = 0;
                    _mode1Packets2[n].C = 0;
                    _mode1Packets2[n].D = 0;
                }
            }
            var ps = _mode1Packets1.Count;
            // Steps are renumbered from 0 and every packet gets the same StepCount, matching what
            // the Updated handlers expect when steps come back.
            for (byte i = 0; i < ps; i++)
            {
                _mode1Packets1[i].StepCount = (byte)ps;
                _mode1Packets1[i].StepNumber = i;
                _mode1Packets2[i].StepCount = (byte)ps;
                _mode1Packets2[i].StepNumber = i;
            }
            // The first device's list goes to index 0 and the second's to index 1; listeners
            // receive the live lists, not copies.
            RaiseNeedSendPackets(_mode1Packets1, 0);
            RaiseNeedSendPackets(_mode1Packets2, 1);
            RaisePropertyChanged(nameof(BinaryGradientProgram));
        }
    }

    #endregion

    #region External switch program

    [AssignedParameter(Alias = nameof(ExtSwitchProgramI))]
    public List<double> ExtSwitchProgramI
    {
        get => GetExtSwitchProgram(_mode2Packets1);
        set
        {
            // Only the first device's switch list is changed and sent.
            SetExtSwitchProgram(_mode2Packets1, value);
            RaiseNeedSendPackets(_mode2Packets1, 0);
            RaisePropertyChanged(nameof(ExtSwitchProgramI));
        }
    }

    /// <summary>
    /// Four numbers per step in the order Time, ExtSwitchI, ExtSwitchII, MarkOut, the same layout
    /// SetExtSwitchProgram parses.
    /// </summary>
    private List<double> GetExtSwitchProgram(IEnumerable<Pump.ModeIIPacket> mode2Packets)
    {
        var res = new List<double>();
        foreach (var p in mode2Packets)
        {
            res.Add(p.Time);
            res.Add(p.ExtSwitchI);
            res.Add(p.ExtSwitchII);
            res.Add(p.MarkOut);
        }
        return res.ToList();
    }
    
    /// <summary>
    /// Mirrors the gradient setter for a single list. The first time is forced to 0 in the caller's
    /// list, and the list is resized to count / 4 with any partial group dropped. Switch and mark
    /// values are cast to byte with fractions dropped, and then the steps are renumbered from 0.
    /// </summary>
    private static void SetExtSwitchProgram(List<Pump.ModeIIPacket> mode2Packets, List<double> value)
    {
        var count = value.Count;
        if (count > 0 && Math.Abs(value[0] - 0) > float.Epsilon) value[0] = 0;
        while (count / 4 > mode2Packets.Count) mode2Packets.Add(new Pump.ModeIIPacket());
        while (count / 4 < mode2Packets.Count) mode2Packets.RemoveAt(mode2Packets.Count - 1);
        for (var i = 0; i + 3 < value.Count; i += 4)
        {
            var n = i / 4;
            if (count > i)
            {
                mode2Packets[n].Time = value[i];
            }

            if (count > i + 1)
            {
                mode2Packets[n].ExtSwitchI = (byte)value[i + 1];
            }

            if (count > i + 2)
            {
                mode2Packets[n].ExtSwitchII = (byte)value[i + 2];
            }

            if (count > i + 3)
            {
                mode2Packets[n].MarkOut = (byte)value[i + 3];
            }
        }
        var ps = mode2Packets.Count;
        for (byte i = 0; i < ps; i++)
        {
            mode2Packets[i].StepCount = (byte)ps;
            mode2Packets[i].StepNumber = i;
        }
    }

    private readonly Pump.ModeIIPacket _mode2Packet2;

    private readonly List<Pump.ModeIIPacket> _mode2Packets2 = new();

    [AssignedParameter(Alias = nameof(ExtSwitchProgramII))]
    public List<double> ExtSwitchProgramII
    {
        get => GetExtSwitchProgram(_mode2Packets2);
        set
        {
            SetExtSwitchProgram(_mode2Packets2, value);
            RaiseNeedSendPackets(_mode2Packets2, 1);
            RaisePropertyChanged(nameof(ExtSwitchProgramII));
        }
    }

    #endregion

    #region Need send packets

    /// <summary>
    /// Listeners do the actual sending; the int is the device index, 0 for the first device and 1
    /// for the second.
    /// </summary>
    public event Action<IEnumerable<IPacket>, int> NeedSendPackets;

    protected virtual void RaiseNeedSendPackets(IEnumerable<IPacket> packets, int deviceIndex) 
    {
        NeedSendPackets?.Invoke(packets, deviceIndex);
    }

    /// <summary>
    /// Takes the latest step time from the first device's gradient and switch lists, using 0 for an
    /// empty list. Each maximum is truncated to a whole number before comparing. Example: gradient
    /// times up to 12.9 and switch times up to 10 give 12.
    /// </summary>
    public double GetAnalysisTime()
    {
        return Math.Max((int)(_mode1Packets1.Count > 0 ? _mode1Packets1.Max(p => p.Time) : 0),
            (int)(_mode2Packets1.Count > 0 ? _mode2Packets1.Max(p => p.Time) : 0));
    }

    /// <summary>
    /// Sends the switch programs before the gradient programs, each for device 0 and then device 1;
    /// the ModeIII lists are not sent.
    /// </summary>
    public void SendAllPackets()
    {
        RaiseNeedSendPackets(_mode2Packets1, 0);
        RaiseNeedSendPackets(_mode2Packets2, 1);
        RaiseNeedSendPackets(_mode1Packets1, 0);
        RaiseNeedSendPackets(_mode1Packets2, 1);
    }

    #endregion

    /// <summary>
    /// The second device's live packets and step lists, paired with the fields above for the first
    /// device.
    /// </summary>
    private readonly Pump.ModeIPacket _mode1Packet2;

    private readonly Pump.ModeIIIPacket _mode3Packet2;

    private readonly List<Pump.ModeIPacket> _mode1Packets2 = new();

    private readonly List<Pump.ModeIIIPacket> _mode3Packets2 = new();
}
