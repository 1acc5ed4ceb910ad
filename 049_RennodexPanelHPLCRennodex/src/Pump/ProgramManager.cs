using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class ProgramManager : NotifyPropertyChanged
    {
        private readonly List<ModeIPacket> _mode1Packets = new List<ModeIPacket>();
        private readonly List<ModeIIPacket> _mode2Packets = new List<ModeIIPacket>();
        private readonly List<ModeIIIPacket> _mode3Packets = new List<ModeIIIPacket>();

        /// <summary>
        /// This must run before device updates can reach this class. Calling it again adds a second
        /// handler, so each update is then copied twice.
        /// </summary>
        internal void Init(ModeIPacket mode1Packet, ModeIIPacket mode2Packet, ModeIIIPacket mode3Packet)
        {
            mode1Packet.Updated += Mode1Updated;
            mode2Packet.Updated += Mode2Updated;
            mode3Packet.Updated += Mode3Updated;
        }

        private void Mode3Updated(object sender, EventArgs e)
        {
            // A StepCount of 0 is ignored, so an empty program from the device never clears the
            // list.
            if (!(sender is ModeIIIPacket packet) || packet.StepCount == 0)
                return;

            while (packet.StepCount < _mode3Packets.Count) _mode3Packets.RemoveAt(_mode3Packets.Count - 1);

            while (packet.StepCount > _mode3Packets.Count) _mode3Packets.Add(new ModeIIIPacket());

            // StepNumber must be below StepCount or this indexer throws. Example: with 3 steps
            // held and a packet for step 2 of 5, two fresh packets are appended and index 2 is
            // overwritten.
            var item = _mode3Packets[packet.StepNumber];

            PacketHelper.Copy(packet, item);

            RaisePropertyChanged(nameof(QuaternaryGradientProgram),
                nameof(BinaryGradientProgram),
                nameof(IsocraticProgram));
        }

        private void Mode1Updated(object sender, EventArgs e)
        {
            if (!(sender is ModeIPacket packet) || packet.StepCount == 0)
                return;

            while (packet.StepCount < _mode1Packets.Count) _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

            while (packet.StepCount > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());

            var item = _mode1Packets[packet.StepNumber];

            PacketHelper.Copy(packet, item);

            RaisePropertyChanged(nameof(QuaternaryGradientProgram),
                nameof(BinaryGradientProgram),
                nameof(IsocraticProgram));
        }

        [AssignedParameter(Alias = nameof(QuaternaryGradientProgram))]
        public List<double> QuaternaryGradientProgram
        {
            get
            {
                var list = new List<double>();

                foreach (var item in _mode1Packets)
                {
                    list.Add(item.Time);
                    list.Add(item.Flow);
                    list.Add(item.A);
                    list.Add(item.B);
                    list.Add(item.C);
                    list.Add(item.D);
                }

                // The caller gets a new list, so editing it changes nothing until it is assigned
                // back.
                return list.ToList();
            }

            set
            {
                var count = value.Count;

                // The first step's time is forced to 0, and the change is written into the
                // caller's list.
                if (count > 0 && Math.Abs(value[0] - 0.0) > float.Epsilon) value[0] = 0;

                while (count / 6 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());

                while (count / 6 < _mode1Packets.Count)
                    _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                // With 1 to 5 values, count / 6 is 0, so one step is added to hold them. For
                // example, 3 values set Time, Flow and A, while B, C and D keep the new packet's
                // defaults.
                if (count > 0 && _mode1Packets.Count == 0) _mode1Packets.Add(new ModeIPacket());

                for (var i = 0; i < value.Count && i / 6 < _mode1Packets.Count; i += 6)
                {
                    var k = i / 6;
                    if (count > i + 0) _mode1Packets[k].Time = value[i + 0];
                    if (count > i + 1) _mode1Packets[k].Flow = value[i + 1];
                    // Composition values are cast to byte, so fractions are cut off: 33.7 becomes
                    // 33.
                    if (count > i + 2) _mode1Packets[k].A = (byte)value[i + 2];
                    if (count > i + 3) _mode1Packets[k].B = (byte)value[i + 3];
                    if (count > i + 4) _mode1Packets[k].C = (byte)value[i + 4];
                    if (count > i + 5) _mode1Packets[k].D = (byte)value[i + 5];
                }

                var length = _mode1Packets.Count;

                // Every step gets the total as StepCount and its index as StepNumber, the same
                // pair the update handlers use to place incoming packets.
                for (byte i = 0; i < length; i++)
                {
                    _mode1Packets[i].StepCount = (byte)length;
                    _mode1Packets[i].StepNumber = i;
                }

                RaisePropertyChanged(nameof(QuaternaryGradientProgram));
            }
        }

        [AssignedParameter(Alias = nameof(BinaryGradientProgram))]
        public List<double> BinaryGradientProgram
        {
            get
            {
                var list = new List<double>();

                foreach (var item in _mode1Packets)
                {
                    list.Add(item.Time);
                    list.Add(item.Flow);
                    list.Add(item.A);
                    list.Add(item.B);
                }

                return list.ToList();
            }

            set
            {
                var count = value.Count;

                // Example: [5, 1.0, 60, 40] becomes one step with Time 0, Flow 1.0, A 60, B 40,
                // and C and D cleared.
                if (count > 0 && Math.Abs(value[0] - 0.0) > float.Epsilon) value[0] = 0;

                while (count / 4 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());

                while (count / 4 < _mode1Packets.Count)
                    _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                if (count > 0 && _mode1Packets.Count == 0) _mode1Packets.Add(new ModeIPacket());

                for (var i = 0; i < value.Count && i / 4 < _mode1Packets.Count; i += 4)
                {
                    var k = i / 4;
                    if (count > i + 0) _mode1Packets[k].Time = value[i + 0];
                    if (count > i + 1) _mode1Packets[k].Flow = value[i + 1];
                    if (count > i + 2) _mode1Packets[k].A = (byte)value[i + 2];

                    // C and D are zeroed only for a full group of four. With 1 to 3 values, they
                    // keep the defaults of the freshly added packet.
                    if (count > i + 3)
                    {
                        _mode1Packets[k].B = (byte)value[i + 3];
                        _mode1Packets[k].C = 0;
                        _mode1Packets[k].D = 0;
                    }
                }

                var length = _mode1Packets.Count;

                for (byte i = 0; i < length; i++)
                {
                    _mode1Packets[i].StepCount = (byte)length;
                    _mode1Packets[i].StepNumber = i;
                }

                RaisePropertyChanged(nameof(BinaryGradientProgram));
            }
        }

        [AssignedParameter(Alias = nameof(IsocraticProgram))]
        public List<double> IsocraticProgram
        {
            get
            {
                var list = new List<double>();

                foreach (var item in _mode1Packets)
                {
                    list.Add(item.Time);
                    list.Add(item.Flow);
                }

                return list.ToList();
            }

            set
            {
                var count = value.Count;

                if (count > 0 && Math.Abs(value[0] - 0.0) > float.Epsilon) value[0] = 0;

                while (count / 2 > _mode1Packets.Count) _mode1Packets.Add(new ModeIPacket());

                while (count / 2 < _mode1Packets.Count)
                    _mode1Packets.RemoveAt(_mode1Packets.Count - 1);

                if (count > 0 && _mode1Packets.Count == 0) _mode1Packets.Add(new ModeIPacket());

                for (var i = 0; i < value.Count && i / 2 < _mode1Packets.Count; i += 2)
                {
                    var k = i / 2;
                    if (count > i + 0) _mode1Packets[k].Time = value[i + 0];
                    if (count > i + 1) _mode1Packets[k].Flow = value[i + 1];

                    // Any step that has a flow gets A = 100 and B, C, D = 0; for example, [0, 1.5,
                    // 10, 2.0] gives two such steps. A single value sets only Time and leaves the
                    // composition at the new packet's defaults.
                    if (count > i + 1)
                    {
                        _mode1Packets[k].A = 100;
                        _mode1Packets[k].B = 0;
                        _mode1Packets[k].C = 0;
                        _mode1Packets[k].D = 0;
                    }
                }

                var length = _mode1Packets.Count;

                for (byte i = 0; i < length; i++)
                {
                    _mode1Packets[i].StepCount = (byte)length;
                    _mode1Packets[i].StepNumber = i;
                }

                RaisePropertyChanged(nameof(IsocraticProgram));
            }
        }

        private void Mode2Updated(object sender, EventArgs e)
        {
            // This follows the same pattern for the mode II list. Only ExtSwitchProgram is raised,
            // since no gradient view reads this list.
            if (!(sender is ModeIIPacket packet) || packet.StepCount == 0)
                return;

            while (packet.StepCount < _mode2Packets.Count) _mode2Packets.RemoveAt(_mode2Packets.Count - 1);

            while (packet.StepCount > _mode2Packets.Count) _mode2Packets.Add(new ModeIIPacket());

            var item = _mode2Packets[packet.StepNumber];

            PacketHelper.Copy(packet, item);

            RaisePropertyChanged(nameof(ExtSwitchProgram));
        }


        [AssignedParameter(Alias = nameof(ExtSwitchProgram))]
        public List<double> ExtSwitchProgram
        {
            get
            {
                var list = new List<double>();

                foreach (var item in _mode2Packets)
                {
                    list.Add(item.Time);
                    list.Add(item.ExtSwitchI);
                    list.Add(item.ExtSwitchII);
                    list.Add(item.MarkOut);
                }

                return list.ToList();
            }

            set
            {
                var count = value.Count;
                // Unlike the gradient setters, there is no fallback step here: 1 to 3 values clear
                // the list and nothing is written, though value[0] is still zeroed.
                if (count > 0 && Math.Abs(value[0] - 0.0) > float.Epsilon) value[0] = 0;
                while (count / 4 > _mode2Packets.Count) _mode2Packets.Add(new ModeIIPacket());
                while (count / 4 < _mode2Packets.Count) _mode2Packets.RemoveAt(_mode2Packets.Count - 1);

                for (var i = 0; i < value.Count && i / 4 < _mode2Packets.Count; i += 4)
                {
                    var k = i / 4;
                    if (count > i + 0) _mode2Packets[k].Time = value[i + 0];
                    if (count > i + 1) _mode2Packets[k].ExtSwitchI = (byte)value[i + 1];
                    if (count > i + 2) _mode2Packets[k].ExtSwitchII = (byte)value[i + 2];
                    if (count > i + 3) _mode2Packets[k].MarkOut = (byte)value[i + 3];
                }

                var length = _mode2Packets.Count;
                for (byte i = 0; i < length; i++)
                {
                    _mode2Packets[i].StepCount = (byte)length;
                    _mode2Packets[i].StepNumber = i;
                }

                RaisePropertyChanged(nameof(ExtSwitchProgram));
            }
        }


        public double GetAnalysisTime() =>
            Math.Max(
                _mode1Packets.Count > 0 ? _mode1Packets.Max(p => p.Time) : 0,
                _mode2Packets.Count > 0 ? _mode2Packets.Max(p => p.Time) : 0
            );

        public IEnumerable<IPacket> GetModePackets() => _mode1Packets.OfType<IPacket>().Concat(_mode2Packets);
    }
}
