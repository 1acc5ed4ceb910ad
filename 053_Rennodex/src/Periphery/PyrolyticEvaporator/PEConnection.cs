/*
 * Connects a device object to a byte transport. Incoming bytes are deserialized into one of four
 * packet instances, and each packet's Updated event pushes the mapped values into the device state
 * and may raise a notification. Outgoing method and command packets go through the same serializer
 * and are handed to the send delegate given to the constructor. Parsing and sending both lock on
 * this instance, so the two directions never run at the same time. The constructor wires every
 * mapping, so input should only be parsed once construction has finished.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.PassiveDevices.PyrolyticEvaporator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    public class PEConnection
    {
        private readonly ParametersPacket _parametersPacket = new ParametersPacket();
        private readonly DevicePacket _devicePacket = new DevicePacket();
        private readonly MethodPacketWritable _methodPacketWritable = new MethodPacketWritable();
        private readonly PropertyMapper _mapper = new PropertyMapper();
        private readonly StagePacket _stagePacket = new StagePacket();
        private readonly DeviceCommandPacket _deviceCommandePacket = new DeviceCommandPacket();
        /// <summary>
        /// Built with a SelfHeaderPacket factory for headers and the four packet instances listed
        /// in the constructor. Incoming data is decoded into those same instances, so their fields
        /// always hold the latest received values.
        /// </summary>
        private readonly PacketSerializer<byte> _packetSerializer;
        private PEDevice _device;
        private Action<byte[]> _send;
        public PEConnection(PEDevice device, Action<byte[]> send)
        {
            _device = device;
            _send = send;
            _packetSerializer = new PacketSerializer<byte>(() => new SelfHeaderPacket(),
                new IPacket<byte>[]
                {
                    _parametersPacket,
                    _devicePacket,
                    _methodPacketWritable,
                    _deviceCommandePacket,
                }) { Reverse = ReverseFlag.None };

            // All four packets report to one handler, which tells them apart by the sender's
            // runtime type.
            _parametersPacket.Updated += PacketWritableUpdated;
            _devicePacket.Updated += PacketWritableUpdated;
            _methodPacketWritable.Updated += PacketWritableUpdated;
            _deviceCommandePacket.Updated += PacketWritableUpdated;

            // Each AddMap pairs a device-state setter and getter with a packet setter and getter.
            // Where the packet field is a byte, the value is cast with (byte), which narrows it on
            // the way into the packet.
            var map = _mapper[_parametersPacket];
            map.AddMap(b => { _device.State.DeviceType = b; }, () => _device.State.DeviceType,
                b => { _parametersPacket.DeviceType = (byte)b; }, () => _parametersPacket.DeviceType);
            map.AddMap(b => { _device.State.CurrentIsotherm = b; }, () => _device.State.CurrentIsotherm,
                b => { _parametersPacket.CurrentIsotherm = (byte)b; }, () => _parametersPacket.CurrentIsotherm);
            map.AddMap(b => { _device.State.CoolingDeviceTemperature = b; }, () => _device.State.CoolingDeviceTemperature,
                b => { _parametersPacket.CoolingDeviceTemperature = b; }, () => _parametersPacket.CoolingDeviceTemperature);
            map.AddMap(b => { _device.State.TransferLineTemperature = b; }, () => _device.State.TransferLineTemperature,
                b => { _parametersPacket.TransferLineTemperature = b; }, () => _parametersPacket.TransferLineTemperature);
            map.AddMap(b => { _device.State.ColdJunctionTemperature = b; }, () => _device.State.ColdJunctionTemperature,
                b => { _parametersPacket.ColdJunctionTemperature = b; }, () => _parametersPacket.ColdJunctionTemperature);
            map.AddMap(b => { _device.State.TDTemperature = b; }, () => _device.State.TDTemperature,
                b => { _parametersPacket.TDTemperature = b; }, () => _parametersPacket.TDTemperature);
            map.AddMap(b => { _device.State.TDRemainingHeatingTime = b; }, () => _device.State.TDRemainingHeatingTime,
                b => { _parametersPacket.TDRemainingHeatingTime = b; }, () => _parametersPacket.TDRemainingHeatingTime);
            map.AddMap(b => { _device.State.CoolingDeviceRemainingHeatingTime = b; }, () => _device.State.CoolingDeviceRemainingHeatingTime,
                b => { _parametersPacket.CoolingDeviceRemainingHeatingTime = b; }, () => _parametersPacket.CoolingDeviceRemainingHeatingTime);
            map.AddMap(b => { _device.State.StateFlag = b; }, () => _device.State.StateFlag,
                b => { _parametersPacket.StateFlag = (byte)b; }, () => _parametersPacket.StateFlag);
            map.AddMap(b => { _device.State.CoolingDeviceTemperatureControlled = b; }, () => _device.State.CoolingDeviceTemperatureControlled,
                b => { _parametersPacket.CoolingDeviceTemperatureControlled = b; }, () => _parametersPacket.CoolingDeviceTemperatureControlled);
            map.AddMap(b => { _device.State.TransferLineTemperatureControlled = b; }, () => _device.State.TransferLineTemperatureControlled,
                b => { _parametersPacket.TransferLineTemperatureControlled = b; }, () => _parametersPacket.TransferLineTemperatureControlled);
            map.AddMap(b => { _device.State.TDTemperatureControlled = b; }, () => _device.State.TDTemperatureControlled,
                b => { _parametersPacket.TDTeperatureControlled = b; }, () => _parametersPacket.TDTeperatureControlled);
            map = _mapper[_devicePacket];
            // For the device packet the state getter returns 0 and the packet setter does nothing,
            // so only the packet-to-state direction carries data. Crash goes through
            // CrashConverter before it is stored.
            map.AddMap<byte>(b => { _device.State.Crash = _device.State.CrashConverter(b); }, () => 0,
                b => { }, () => _devicePacket.Crash);
            map.AddMap<byte>(b => { _device.State.Periphery = b; }, () => 0,
                b => { }, () => _devicePacket.Periphery);
            map = _mapper[_deviceCommandePacket];
            map.AddMap(s => { _device.State.Version = s == null ? null : string.Join(".", s); }, () => new byte[4],
                s => { _deviceCommandePacket.Version = s; }, () => _deviceCommandePacket.Version);
        }


        /// <summary>
        /// Copies the method into the shared writable packet. The isotherm lists become stage
        /// arrays of fixed length: 5 stages for TD and 3 for the cooling device.
        /// </summary>
        private void UpdateMethodPacket(MethodPacketWritable methodPacket, PEMethod mode)
        {
            methodPacket.TDTemperature = GetProgramStages(5, mode.TDIsotherm);
            methodPacket.CoolingDeviceTemperature = GetProgramStages(3, mode.CoolingDeviceIsotherm);
            methodPacket.TransferLineHeatingTemperature = mode.TransferLineHeatingTemperature;
            methodPacket.TransferLineHeatingTimeOffset = mode.TransferLineHeatingTimeOffset;
            methodPacket.CollingDeviceCoolingTemp = mode.CollingDeviceCoolingTemp;
            methodPacket.TDAnnealingTemperature = mode.TDAnnealingTemperature;
            methodPacket.TDAnnealingTime = mode.TDAnnealingTime;
            methodPacket.TDMode = (byte)mode.TDMode;
            methodPacket.TransferLineAnnealingTemperature = mode.TransferLineAnnealingTemperature;
            methodPacket.TransferLineAnnealingHeatingSpeed = mode.TransferLineAnnealingHeatingSpeed;
            methodPacket.CoolingDeviceAnnealingTemperature = mode.CoolingDeviceAnnealingTemperature;
            methodPacket.CoolingDeviceAnnealingHeatingSpeed = mode.CoolingDeviceAnnealingHeatingSpeed;
            methodPacket.TDAnnealingHeatingSpeed = mode.TDAnnealingHeatingSpeed;
        }

        /// <summary>
        /// Flattens stages into a list of temperature, time and speed in that order per stage,
        /// which is the layout GetProgramStages reads.
        /// </summary>
        private List<double> GetProgramDoubles(MethodPacketWritable.ProgramStage[] stages)
        {
            var program = new List<double>();
            foreach (var stage in stages)
            {
                program.Add(stage.Temperature);
                program.Add(stage.Time);
                program.Add(stage.Speed);
            }
            return program;
        }
        /// <summary>
        /// Reads the list as consecutive triples, and each index divisible by 3 starts a new stage.
        /// For example, 7 values start stages at indices 0, 3 and 6, so there are 3 stages even
        /// though the last triple is incomplete. With count 5, two default stages are appended;
        /// with count 2, the third stage is dropped. An empty list gives count default stages.
        /// </summary>
        private MethodPacketWritable.ProgramStage[] GetProgramStages(int count, List<double> program)
        {
            var origins = new List<MethodPacketWritable.ProgramStage>();
            var stage = new MethodPacketWritable.ProgramStage();
            for (int i = 0; i < program.Count; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        stage = new MethodPacketWritable.ProgramStage() { Temperature = program[i] };
                        origins.Add(stage);
                        break;
                    case 1:
                        stage.Time = program[i];
                        break;
                    case 2:
                        stage.Speed = program[i];
                        break;
                }
            }
            while (origins.Count < count) origins.Add(new MethodPacketWritable.ProgramStage());
            while (origins.Count > count) origins.RemoveAt(origins.Count - 1);
            return origins.ToArray();
        }

        /// <summary>
        /// Overwrites the same packet instance each time, so a method sent earlier is not kept.
        /// </summary>
        public void RunMethod(PEMethod mode)
        {
            UpdateMethodPacket(_methodPacketWritable, mode);
            SendPacket(_methodPacketWritable);
        }
        public void SendStart()
        {
            // A fresh packet is built for each command, so no command state is shared between
            // calls.
            SendPacket(new CommandPacket() { Command = Command.StartAnalysis });
        }
        public void SendStop()
        {
            SendPacket(new CommandPacket() { Command = Command.StopAnalysis });
        }
        public event Action<byte[]> InputData;
        /// <summary>
        /// A null array is ignored. Listeners on InputData receive the raw bytes before decoding,
        /// so they still see the data if deserialization later throws.
        /// </summary>
        public void ParseInputData(byte[] data)
        {
            lock (this)
            {
                if (data == null) return;
                InputData?.Invoke(data);
                using (var stream = new MemoryStream(data))
                {
                    // If the serializer raises Updated synchronously, the mapping and the OnState
                    // or OnDeviceUpdate handlers run while this lock is held.
                    _packetSerializer.Deserialize(stream);
                }
            }
        }
        public event Action OnState;
        public event Action OnDeviceUpdate;
        /// <summary>
        /// Copies the sender's mapped values into the device state through its map, then notifies
        /// listeners. Only a parameters packet raises OnState and only a device packet raises
        /// OnDeviceUpdate; the other packets update state without an event.
        /// </summary>
        private void PacketWritableUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
            if (sender is ParametersPacket) OnState?.Invoke();
            if (sender is DevicePacket) OnDeviceUpdate?.Invoke();
        }
        public event Action<byte[]> OutputData;
        /// <summary>
        /// Serializes one packet per call under the same lock as parsing. OutputData is raised
        /// before the transport call, so an exception in an OutputData handler stops the bytes from
        /// being sent.
        /// </summary>
        public void SendPacket(IPacket<byte> packet)
        {
            lock (this)
            {
                using (var stream = new MemoryStream())
                {
                    _packetSerializer.Serialize(stream, new[] { packet });
                    var data = stream.ToArray();
                    OutputData?.Invoke(data);
                    
                    _send.Invoke(data);
                }
            }
        }
    }
}
