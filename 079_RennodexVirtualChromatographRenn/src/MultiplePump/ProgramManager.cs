/*
 * Keeps a step-by-step copy of the programs of two pumps and converts them to and from flat
 * numeric arrays used as panel parameters. Packets arriving for the first or second pump fire
 * Updated. The handlers resize the matching list to the packet's StepCount, copy the packet into
 * slot StepNumber and raise the affected property names. Panel writes through the setters rebuild
 * the lists from arrays, renumber the steps and raise NeedSendPackets with device index 0 for the
 * first pump and 1 for the second. GetAnalysisTime reads the first pump's lists to give the
 * program length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class ProgramManager : GCEmulator.Communication.Helpers.NotifyPropertyChanged
    {
        readonly Pump.ModeIPacket _mode1Packet1;
        readonly Pump.ModeIPacket _mode1Packet2;
        readonly Pump.ModeIIPacket _mode2Packet1;
        readonly Pump.ModeIIPacket _mode2Packet2;
        readonly Pump.ModeIIIPacket _mode3Packet1;
        readonly Pump.ModeIIIPacket _mode3Packet2;
        /// <summary>
        /// Per-pump step lists; suffix 1 or 2 matches the packet they mirror and the device index 0
        /// or 1 used when sending.
        /// </summary>
        readonly List<Pump.ModeIPacket> _mode1Packets1 = new List<Pump.ModeIPacket>();
        readonly List<Pump.ModeIIPacket> _mode2Packets1 = new List<Pump.ModeIIPacket>();
        readonly List<Pump.ModeIIIPacket> _mode3Packets1 = new List<Pump.ModeIIIPacket>();
        readonly List<Pump.ModeIPacket> _mode1Packets2 = new List<Pump.ModeIPacket>();
        readonly List<Pump.ModeIIPacket> _mode2Packets2 = new List<Pump.ModeIIPacket>();
        readonly List<Pump.ModeIIIPacket> _mode3Packets2 = new List<Pump.ModeIIIPacket>();
        /// <summary>
        /// Percent split reused for gradient steps whose total flow is zero.
        /// </summary>
        double _lastA;
        double _lastB;

        public ProgramManager(Pump.ModeIPacket mode1Packet1, Pump.ModeIIPacket mode2Packet1, Pump.ModeIIIPacket mode3Packet1, Pump.ModeIPacket mode1Packet2, Pump.ModeIIPacket mode2Packet2, Pump.ModeIIIPacket mode3Packet2)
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

        /// <summary>
        /// Packets with StepCount 0 are ignored, so updates never empty a list. A longer list is
        /// trimmed from the end and a shorter one padded with blank packets; for example, StepCount
        /// 3 on a 5-step list keeps steps 0 to 2. Step StepNumber is then overwritten with a copy
        /// of the packet.
        /// </summary>
        void Mode3PacketUpdated(object sender, EventArgs e)
        {
            var packet = sender as Pump.ModeIIIPacket;
            if (packet == null || packet.StepCount == 0)
                return;

            var packets = sender == _mode3Packet1 ? _mode3Packets1 : _mode3Packets2;
            while (packet.StepCount < packets.Count)
                packets.RemoveAt(packets.Count - 1);

            while (packet.StepCount > packets.Count)
                packets.Add(new Pump.ModeIIIPacket());

            var p = packets[packet.StepNumber];
            PacketHelper.Copy(packet, p);
            RaisePropertyChanged("BinaryGradientProgram");
        }

        /// <summary>
        /// Same resizing and copying as for mode III; both switch program names are raised because
        /// the handler serves both pumps.
        /// </summary>
        void Mode2PacketUpdated(object sender, EventArgs e)
        {
            var packet = sender as Pump.ModeIIPacket;
            if (packet == null || packet.StepCount == 0)
                return;

            var packets = sender == _mode2Packet1 ? _mode2Packets1 : _mode2Packets2;
            while (packet.StepCount < packets.Count)
                packets.RemoveAt(packets.Count - 1);

            while (packet.StepCount > packets.Count)
                packets.Add(new Pump.ModeIIPacket());

            var p = packets[packet.StepNumber];
            PacketHelper.Copy(packet, p);
            RaisePropertyChanged("ExtSwitchProgramI", "ExtSwitchProgramII");
        }

        void Mode1PacketUpdated(object sender, EventArgs e)
        {
            var packet = sender as Pump.ModeIPacket;
            if (packet == null || packet.StepCount == 0)
                return;

            var packets = sender == _mode1Packet1 ? _mode1Packets1 : _mode1Packets2;
            while (packet.StepCount < packets.Count)
                packets.RemoveAt(packets.Count - 1);

            while (packet.StepCount > packets.Count)
                packets.Add(new Pump.ModeIPacket());

            var p = packets[packet.StepNumber];
            PacketHelper.Copy(packet, p);
            RaisePropertyChanged("BinaryGradientProgram");
        }

        #region Properties

        /// <summary>
        /// Ten values per step: the first pump's time, the total flow, the first and second pump's
        /// shares in percent, then six zeros. Only steps present in both lists are returned.
        /// Example: flows 0.6 and 0.4 give 1.0, 60, 40.
        /// </summary>
        [ModeParameter(Alias = "BinaryGradientProgram")]
        public double[] BinaryGradientProgram
        {
            get
            {
                var parameters = new List<double>();
                for (var i = 0; i < Math.Min(_mode1Packets1.Count, _mode1Packets2.Count); i++)
                {
                    var p1 = _mode1Packets1[i];
                    var p2 = _mode1Packets2[i];

                    parameters.Add(p1.Time);
                    var flow = p1.Flow + p2.Flow;
                    parameters.Add(flow);
                    // The split is refreshed only from step 0 when its flow is nonzero, and
                    // zero-flow steps report that split; if step 0 itself has zero flow, values
                    // from an earlier call are used, or 0 at first.
                    if (flow != 0 && i == 0)
                    {
                        _lastA = p1.Flow * 100.0 / flow;
                        _lastB = p2.Flow * 100.0 / flow;
                    }

                    parameters.Add(flow == 0 ? _lastA : p1.Flow * 100.0 / flow);
                    parameters.Add(flow == 0 ? _lastB : p2.Flow * 100.0 / flow);
                    parameters.Add(0);
                    parameters.Add(0);
                    parameters.Add(0);
                    parameters.Add(0);
                    parameters.Add(0);
                    parameters.Add(0);
                }

                return parameters.ToArray();
            }

            set
            {
                // The first time is forced to 0, which also changes the caller's array. Both lists
                // are resized to count / 10 steps by integer division, so 25 values give two steps
                // and the last five are ignored.
                var count = value.Length;
                if (count > 0 && Math.Abs(value[0] - 0.0f) > float.Epsilon)
                    value[0] = 0;

                while (count / 10 > _mode1Packets1.Count)
                    _mode1Packets1.Add(new Pump.ModeIPacket());

                while (count / 10 > _mode1Packets2.Count)
                    _mode1Packets2.Add(new Pump.ModeIPacket());

                while (count / 10 < _mode1Packets1.Count)
                    _mode1Packets1.RemoveAt(_mode1Packets1.Count - 1);

                while (count / 10 < _mode1Packets2.Count)
                    _mode1Packets2.RemoveAt(_mode1Packets2.Count - 1);

                var flow = 0.0;
                // For each full group of ten, the time goes to both pumps and the byte-cast
                // percentages go into A (70.9 becomes 70). Each pump's Flow is the total flow
                // times its own A / 100, so [0, 1.0, 70, 30, ...] gives the first pump 0.7 and the
                // second 0.3. B, C and D are cleared.
                for (var i = 0; i + 9 < value.Length; i += 10)
                {
                    var j = i / 10;
                    if (count > i)
                    {
                        _mode1Packets1[j].Time = value[i];
                        _mode1Packets2[j].Time = value[i];
                    }

                    if (count > i + 1)
                        flow = value[i + 1];

                    if (count > i + 2)
                        _mode1Packets1[j].A = (byte)value[i + 2];

                    if (count > i + 3)
                    {
                        _mode1Packets2[j].A = (byte)value[i + 3];
                        _mode1Packets1[j].Flow = flow * _mode1Packets1[j].A / 100;
                        _mode1Packets2[j].Flow = flow * _mode1Packets2[j].A / 100;
                        _mode1Packets1[j].B = 0;
                        _mode1Packets1[j].C = 0;
                        _mode1Packets1[j].D = 0;
                        _mode1Packets2[j].B = 0;
                        _mode1Packets2[j].C = 0;
                        _mode1Packets2[j].D = 0;
                    }
                }

                // Both lists are renumbered 0..n-1 with StepCount n before sending, so each sent
                // packet carries its position and the program length.
                var stepCount = _mode1Packets1.Count;
                for (byte i = 0; i < stepCount; i++)
                {
                    _mode1Packets1[i].StepCount = (byte)stepCount;
                    _mode1Packets1[i].StepNumber = i;

                    _mode1Packets2[i].StepCount = (byte)stepCount;
                    _mode1Packets2[i].StepNumber = i;
                }

                // Device 0 is sent before device 1, and only then is the property change raised.
                RaiseNeedSendPackets(_mode1Packets1, 0);
                RaiseNeedSendPackets(_mode1Packets2, 1);
                RaisePropertyChanged("BinaryGradientProgram");
            }
        }

        [ModeParameter(Alias = "ExtSwitchProgramI")]
        public double[] ExtSwitchProgramI
        {
            get { return GetExtSwitchProgram(_mode2Packets1); }
            set
            {
                SetExtSwitchProgram(_mode2Packets1, value);
                RaiseNeedSendPackets(_mode2Packets1, 0);
                RaisePropertyChanged("ExtSwitchProgramI");
            }
        }

        /// <summary>
        /// Four values per step: time, ExtSwitchI, ExtSwitchII, MarkOut.
        /// </summary>
        double[] GetExtSwitchProgram(IEnumerable<Pump.ModeIIPacket> mode2Packets)
        {
            var parameters = new List<double>();
            foreach (var p in mode2Packets)
            {
                parameters.Add(p.Time);
                parameters.Add(p.ExtSwitchI);
                parameters.Add(p.ExtSwitchII);
                parameters.Add(p.MarkOut);
            }

            return parameters.ToArray();
        }

        /// <summary>
        /// Works like the gradient setter with groups of four: forces the first time to 0, resizes
        /// the list to count / 4 steps, casts the switch values to byte and renumbers. It only
        /// edits the list; the callers send the packets and notify.
        /// </summary>
        static void SetExtSwitchProgram(List<Pump.ModeIIPacket> mode2Packets, double[] value)
        {
            var count = value.Length;
            if (count > 0 && Math.Abs(value[0] - 0.0f) > float.Epsilon)
                value[0] = 0;

            while (count / 4 > mode2Packets.Count)
                mode2Packets.Add(new Pump.ModeIIPacket());

            while (count / 4 < mode2Packets.Count)
                mode2Packets.RemoveAt(mode2Packets.Count - 1);

            for (var i = 0; i + 3 < value.Length; i += 4)
            {
                var j = i / 4;
                if (count > i)
                    mode2Packets[j].Time = value[i];

                if (count > i + 1)
                    mode2Packets[j].ExtSwitchI = (byte)value[i + 1];

                if (count > i + 2)
                    mode2Packets[j].ExtSwitchII = (byte)value[i + 2];

                if (count > i + 3)
                    mode2Packets[j].MarkOut = (byte)value[i + 3];
            }

            var stepCount = mode2Packets.Count;
            for (byte i = 0; i < stepCount; i++)
            {
                mode2Packets[i].StepCount = (byte)stepCount;
                mode2Packets[i].StepNumber = i;
            }
        }

        [ModeParameter(Alias = "ExtSwitchProgramII")]
        public double[] ExtSwitchProgramII
        {
            get { return GetExtSwitchProgram(_mode2Packets2); }
            set
            {
                SetExtSwitchProgram(_mode2Packets2, value);
                RaiseNeedSendPackets(_mode2Packets2, 1);
                RaisePropertyChanged("ExtSwitchProgramII");
            }
        }

        #endregion

        /// <summary>
        /// Subscribers receive the whole step list and the device index, 0 or 1.
        /// </summary>
        public event Action<IEnumerable<IPacket>, int> NeedSendPackets;
        protected virtual void RaiseNeedSendPackets(IEnumerable<IPacket> packets, int deviceIndex)
        {
            var handler = NeedSendPackets;
            if (handler != null) handler(packets, deviceIndex);
        }

        /// <summary>
        /// Largest step time across the first pump's gradient and switch steps, or 0 if both lists
        /// are empty. Gradient times 0, 5, 12 and switch times 0, 8 give 12. The second pump's
        /// lists are not consulted.
        /// </summary>
        public double GetAnalysisTime()
        {
            return Math.Max(_mode1Packets1.Count > 0 ? _mode1Packets1.Max(p => p.Time) : 0, _mode2Packets1.Count > 0 ? _mode2Packets1.Max(p => p.Time) : 0);
        }
    }
}
