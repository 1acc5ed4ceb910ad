/*
 * Keeps three step programs as lists of mode I, mode II and mode III packets and converts each to
 * and from a flat array of doubles, a fixed number of values per step. Data arrives two ways.
 * Device-side packets raise Updated; the handler resizes the matching list to the packet's
 * StepCount and copies the packet into the slot at its StepNumber. The array setters rebuild a
 * whole list, renumber every step and raise NeedSendPackets with it. Both paths raise property
 * change by program name, and Reset empties all three lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class ProgramManager : NotifyPropertyChanged
    {
        /// <summary>
        /// Shared by the quaternary, binary and isocratic views. All three read and write this one
        /// list.
        /// </summary>
        private readonly List<ModeIPacket> _mode1Packets = new List<ModeIPacket>();
        private readonly List<ModeIIPacket> _mode2Packets = new List<ModeIIPacket>();
        /// <summary>
        /// Valve steps, filled either by Mode3Updated or by the ValvesProgram setter.
        /// </summary>
        private readonly List<ModeIIIPacket> _mode3Packets = new List<ModeIIIPacket>();

        /// <summary>
        /// Only the Updated events of these packets are used; the packets are not stored. Step data
        /// is read from each event's sender.
        /// </summary>
        public ProgramManager(ModeIPacket mode1Packet, ModeIIPacket mode2Packet, ModeIIIPacket mode3Packet)
        {
            mode1Packet.Updated += Mode1Updated;
            mode2Packet.Updated += Mode2Updated;
            mode3Packet.Updated += Mode3Updated;
        }

        /// <summary>
        /// Empties every list and raises change for all five program names, so anything bound to
        /// them shows empty programs.
        /// </summary>
        public void Reset()
        {
            _mode1Packets.Clear();
            _mode2Packets.Clear();
            _mode3Packets.Clear();

            RaisePropertyChanged("ValvesProgram");
            RaisePropertyChanged("QuaternaryGradientProgram", "BinaryGradientProgram", "IsocraticProgram");
            RaisePropertyChanged("ExtSwitchProgram");
        }

        /// <summary>
        /// Raised by each array setter with the complete rebuilt list, so every step is sent again,
        /// not only the changed ones. Receivers get the list object itself.
        /// </summary>
        public event Action<IEnumerable<IPacket>> NeedSendPackets;

        protected virtual void RaiseNeedSendPackets(IEnumerable<IPacket> packets)
        {
            // Copying the delegate first keeps it from becoming null between the check and the
            // call if a handler unsubscribes in between.
            var handler = NeedSendPackets;
            if (handler != null) handler(packets);
        }

        #region ValvesProgram

        /// <summary>
        /// Device-side path. The incoming packet carries one step plus the program's total
        /// StepCount. The list is trimmed or padded to that count, then the step at StepNumber is
        /// overwritten, so StepNumber must be below StepCount. A StepCount of zero leaves the list
        /// untouched.
        /// </summary>
        private void Mode3Updated(object sender, EventArgs e)
        {
            var packet = sender as ModeIIIPacket;
            if (packet == null || packet.StepCount == 0) return;

            while (packet.StepCount < _mode3Packets.Count) _mode3Packets.RemoveAt(_mode3Packets.Count - 1);
            while (packet.StepCount > _mode3Packets.Count) _mode3Packets.Add(new ModeIIIPacket());

            // Copying into the list's own packet keeps each stored step separate from the incoming
            // packet object.
            var packet2 = _mode3Packets[packet.StepNumber];

            PacketHelper.Copy(packet, packet2);

            RaisePropertyChanged("ValvesProgram");
        }

        /// <summary>
        /// Five values per step: motor position, then one column each for valves A to D. A valve
        /// column holds the flag's own bit value when set and 0 otherwise. The setter counts any
        /// value above 0 as set, so a read followed by a write keeps the valve state.
        /// </summary>
        [ModeParameter(Alias = "ValvesProgram")]
        public double[] ValvesProgram
        {
            get
            {
                var result = new List<double>();
                foreach (var packet in _mode3Packets)
                {
                    result.Add(packet.MotorPosition);
                    result.Add((byte) (packet.ValveState & ValvesState.A));
                    result.Add((byte)(packet.ValveState & ValvesState.B));
                    result.Add((byte)(packet.ValveState & ValvesState.C));
                    result.Add((byte)(packet.ValveState & ValvesState.D));
                }

                return result.ToArray();
            }
            set
            {
                // Every group of five makes a step, and a trailing partial group makes one too,
                // taking only the values that are present.
                var len = value.Length;
                
                while ((len + 4)/5 > _mode3Packets.Count) _mode3Packets.Add(new ModeIIIPacket());
                while ((len + 4)/5 < _mode3Packets.Count) _mode3Packets.RemoveAt(_mode3Packets.Count - 1);

                // Rounding up with (len + 4) / 5 makes 7 values into 2 steps. The second step
                // takes its motor position from value[5] and valve A from value[6], with B to D
                // cleared.
                for (var i = 0; i < value.Length; i += 5)
                {
                    var number = i/5;
                    if (len > i)
                        _mode3Packets[number].MotorPosition = (int) value[i];
                    
                    // The state is cleared first, so a valve column missing from a short group
                    // ends up unset rather than keeping an older flag.
                    _mode3Packets[number].ValveState = 0;
                    if (len > i + 1 && value[i + 1] > 0) _mode3Packets[number].ValveState |= ValvesState.A;
                    if (len > i + 2 && value[i + 2] > 0) _mode3Packets[number].ValveState |= ValvesState.B;
                    if (len > i + 3 && value[i + 3] > 0) _mode3Packets[number].ValveState |= ValvesState.C;
                    if (len > i + 4 && value[i + 4] > 0) _mode3Packets[number].ValveState |= ValvesState.D;
                }
                // Steps are renumbered from 0 and each gets the new total, so the packets sent
                // describe a complete program.
                var count = _mode3Packets.Count;
                for (byte i = 0; i < count; i++)
                {
                    _mode3Packets[i].StepCount = (byte) count;
                    _mode3Packets[i].StepNumber = i;
                }
                RaiseNeedSendPackets(_mode3Packets);
                RaisePropertyChanged("ValvesProgram");
            }
        }

        #endregion

        #region QuaternaryGradientProgram

        /// <summary>
        /// Same resize-then-copy path as for valve steps. Change is raised for all three gradient
        /// views because they share one list.
        /// </summary>
        private void Mode1Updated(object sender, EventArgs e)
        {
            var packet = sender as ModeIPacket;
            if (packet == null || packet.StepCount == 0) return;

            while (packet.StepCount < _mode1Packets.Count) _mode1Packets.RemoveAt(_mode1Packets.Count-1);
            while (packet.StepCount > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());

            var packet2 = _mode1Packets[packet.StepNumber];

            PacketHelper.Copy(packet, packet2);

            RaisePropertyChanged("QuaternaryGradientProgram", "BinaryGradientProgram", "IsocraticProgram");
        }
        /// <summary>
        /// Ten values per step: time, flow, A, B, C and D, then four columns that the getter always
        /// fills with 0 and the setter ignores.
        /// </summary>
        [ModeParameter(Alias = "QuaternaryGradientProgram")]
        public double[] QuaternaryGradientProgram
        {
            get
            {
                var result = new List<double>();
                foreach (var packet in _mode1Packets)
                {
                    result.Add(packet.Time);
                    result.Add(packet.Flow);
                    result.Add(packet.A);
                    result.Add(packet.B);
                    result.Add(packet.C);
                    result.Add(packet.D);
                    // too many preasure
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                }

                return result.ToArray();
            }
            set
            {
                var len = value.Length;
                // A nonzero first time is replaced with 0, in the caller's array as well, so the
                // program always starts at time 0.
                if (len > 0 && Math.Abs(value[0] - 0d) > float.Epsilon) value[0] = 0;
                while ((len + 9)/10 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());
                while ((len + 9)/10 < _mode1Packets.Count) _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                // With (len + 9) / 10 steps, 14 values make 2 steps. The second takes time, flow,
                // A and B from value[10] to value[13], while C and D keep what the packet already
                // held, which is the default for a newly added step.
                for (var i = 0; i < value.Length; i += 10)
                {
                    var number = i/10;
                    if(len > i) 
                        _mode1Packets[number].Time = value[i];
                    if (len > i + 1) 
                        _mode1Packets[number].Flow = value[i + 1];
                    if (len > i + 2) 
                        _mode1Packets[number].A = (byte) value[i + 2];
                    if (len > i + 3) 
                        _mode1Packets[number].B = (byte) value[i + 3];
                    if (len > i + 4) 
                        _mode1Packets[number].C = (byte) value[i + 4];
                    if (len > i + 5) 
                        _mode1Packets[number].D = (byte) value[i + 5];
                }
                // Renumbering runs after the fill loop, so kept steps as well as new ones get the
                // current total.
                var count = _mode1Packets.Count;
                for (byte i = 0; i < count; i++)
                {
                    _mode1Packets[i].StepCount = (byte) count;
                    _mode1Packets[i].StepNumber = i;
                }
                RaiseNeedSendPackets(_mode1Packets);
                RaisePropertyChanged("QuaternaryGradientProgram");
            }
        }

        #endregion

        #region BinaryGradientProgram

        /// <summary>
        /// Reads the same ten-value layout as the quaternary view; only the setter differs.
        /// </summary>
        [ModeParameter(Alias = "BinaryGradientProgram")]
        public double[] BinaryGradientProgram
        {
            get
            {
                var result = new List<double>();
                foreach (var packet in _mode1Packets)
                {
                    result.Add(packet.Time);
                    result.Add(packet.Flow);
                    result.Add(packet.A);
                    result.Add(packet.B);
                    result.Add(packet.C);
                    result.Add(packet.D);
                    // too many preasure
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                }

                return result.ToArray();
            }
            set
            {
                var len = value.Length;
                if (len > 0 && Math.Abs(value[0] - 0d) > float.Epsilon) value[0] = 0;
                while ((len + 9)/10 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());
                while ((len + 9)/10 < _mode1Packets.Count) _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                for (var i = 0; i < value.Length; i += 10)
                {
                    var number = i/10;
                    if(len > i) _mode1Packets[number].Time = value[i];
                    if(len > i+1) _mode1Packets[number].Flow = value[i+1];
                    if (len > i + 2) _mode1Packets[number].A = (byte) value[i + 2];
                    // Writing B also zeroes C and D, so a binary step uses only A and B. If a
                    // group ends before B, C and D are left as they were.
                    if (len > i + 3)
                    {
                        _mode1Packets[number].B = (byte) value[i + 3];
                        _mode1Packets[number].C = 0;
                        _mode1Packets[number].D = 0;
                    }
                }
                var count = _mode1Packets.Count;
                for (byte i = 0; i < count; i++)
                {
                    _mode1Packets[i].StepCount = (byte) count;
                    _mode1Packets[i].StepNumber = i;
                }
                RaiseNeedSendPackets(_mode1Packets);
                RaisePropertyChanged("BinaryGradientProgram");
            }
        }

        #endregion

        #region IsocraticProgram

        [ModeParameter(Alias = "IsocraticProgram")]
        public double[] IsocraticProgram
        {
            get
            {
                var result = new List<double>();
                foreach (var packet in _mode1Packets)
                {
                    result.Add(packet.Time);
                    result.Add(packet.Flow);
                    result.Add(packet.A);
                    result.Add(packet.B);
                    result.Add(packet.C);
                    result.Add(packet.D);
                    // too many preasure
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                    result.Add(0);
                }

                return result.ToArray();
            }
            set
            {
                var len = value.Length;
                if (len > 0 && Math.Abs(value[0] - 0d) > float.Epsilon) value[0] = 0;
                while ((len + 9) / 10 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());
                while ((len + 9) / 10 < _mode1Packets.Count) _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                for (var i = 0; i < value.Length; i += 10)
                {
                    var number = i / 10;
                    if (len > i) _mode1Packets[number].Time = value[i];
                    if (len > i + 1) _mode1Packets[number].Flow = value[i + 1];
                    // A step that has a third value is forced to A = 100 and B, C, D = 0; the
                    // supplied composition values are never read. Time and flow still come from
                    // the array.
                    if (len > i + 2)
                    {
                        _mode1Packets[number].A = 100;
                        _mode1Packets[number].B = 0;
                        _mode1Packets[number].C = 0;
                        _mode1Packets[number].D = 0;
                    }
                }
                var count = _mode1Packets.Count;
                for (byte i = 0; i < count; i++)
                {
                    _mode1Packets[i].StepCount = (byte)count;
                    _mode1Packets[i].StepNumber = i;
                }
                RaiseNeedSendPackets(_mode1Packets);
                RaisePropertyChanged("IsocraticProgram");
            }
        }

        #endregion

        #region ExtSwitchProgram

        private void Mode2Updated(object sender, EventArgs e)
        {
            var packet = sender as ModeIIPacket;
            if (packet == null || packet.StepCount == 0) return;

            while (packet.StepCount < _mode2Packets.Count) _mode2Packets.RemoveAt(_mode2Packets.Count - 1);
            while (packet.StepCount > _mode2Packets.Count) _mode2Packets.Add(new ModeIIPacket());

            var packet2 = _mode2Packets[packet.StepNumber];

            PacketHelper.Copy(packet, packet2);

            RaisePropertyChanged("ExtSwitchProgram");
        }

        /// <summary>
        /// Four values per step: time, two external switch states and a mark output, each non-time
        /// value cast to byte when written.
        /// </summary>
        [ModeParameter(Alias = "ExtSwitchProgram")]
        public double[] ExtSwitchProgram
        {
            get
            {
                var result = new List<double>();
                foreach (var packet in _mode2Packets)
                {
                    result.Add(packet.Time);
                    result.Add(packet.ExtSwitchI);
                    result.Add(packet.ExtSwitchII);
                    result.Add(packet.MarkOut);
                }

                return result.ToArray();
            }
            set
            {
                var len = value.Length;
                // As with the gradient programs, any nonzero first time is forced to 0 in the
                // caller's array.
                if (len > 0 && Math.Abs(value[0] - 0d) > float.Epsilon) value[0] = 0;
                while ((len + 3)/4 > _mode2Packets.Count) _mode2Packets.Add(new ModeIIPacket());
                while ((len + 3)/4 < _mode2Packets.Count) _mode2Packets.RemoveAt(_mode2Packets.Count - 1);

                // Rounding up with (len + 3) / 4 makes 6 values into 2 steps. The second step then
                // sets only its time and ExtSwitchI, from value[4] and value[5].
                for (var i = 0; i < value.Length; i+=4)
                {
                    var number = i/4;
                    if (len > i) _mode2Packets[number].Time = value[i];
                    if (len > i + 1) _mode2Packets[number].ExtSwitchI = (byte) value[i + 1];
                    if (len > i + 2) _mode2Packets[number].ExtSwitchII = (byte) value[i + 2];
                    if (len > i + 3) _mode2Packets[number].MarkOut = (byte) value[i + 3];
                }
                var count = _mode2Packets.Count;
                for (byte i = 0; i < count; i++)
                {
                    _mode2Packets[i].StepCount = (byte)count;
                    _mode2Packets[i].StepNumber = i;
                }
                RaiseNeedSendPackets(_mode2Packets);
                RaisePropertyChanged("ExtSwitchProgram");
            }
        }

        #endregion

        public double GetAnalysisTime()
        {
            return Math.Max(_mode1Packets.Count > 0 ? _mode1Packets.Max(p => p.Time) : 0, _mode2Packets.Count > 0 ? _mode2Packets.Max(p => p.Time) : 0);
        }
    }
}
