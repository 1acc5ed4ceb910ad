/*
 * Gathers the detector's full setup into one binary packet: a command, two channel blocks, a
 * program count, an initial event, external input and output modes, two signal outputs, and scan
 * and diagnosis blocks. Nested blocks are created once in the constructor and kept readonly, so a
 * read fills the existing objects and references taken to them stay valid. Serialize places every
 * field at a fixed byte offset with Seek, reads or writes through the same getter/setter pairs,
 * and raises Updated only after a read.
 */
using System;
using System.Dynamic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using Scan = Rennodex.VirtualChromatograph.CALNOREN.Uvc9020.Scan;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    public class SetupPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private Command _command;
        private readonly Channel _channelA;
        private readonly Channel _channelB;
        private uint _programCount;
        private readonly EventPacket _initEvent;
        private ExternalEdgeInput _azExtIn;
        private ExternalEdgeInput _lampExtIn;
        private ExternalEdgeInput _chartExtIn;
        private ExternalEdgeInput _startExtIn;
        private ExternalLevelInput _readyExtIn;
        private ExternalContactOutput _readyExtOut;
        private ExternalContactOutput _startExtOut;
        private ExternalContactOutput _defaultMarkOut;
        private uint _extoutTime;
        private readonly SigOut _sigOutA;
        private readonly SigOut _sigOutB;
        private readonly Scan _scan;
        private readonly Diagnosis _diagnosis;

        /// <summary>
        /// Each nested block gets an id made from this packet's id plus its property name, for
        /// example SetupPacket.ChannelA with the default id. Two setups with different ids
        /// therefore give their blocks distinct ids.
        /// </summary>
        public SetupPacket(string id = nameof(SetupPacket))
        {
            _id = id;
            _channelA = new Channel($"{id}.{nameof(ChannelA)}");
            _channelB = new Channel($"{id}.{nameof(ChannelB)}");
            _initEvent = new EventPacket($"{id}.{nameof(InitEvent)}");
            _sigOutA = new SigOut($"{id}.{nameof(SigOutA)}");
            _sigOutB = new SigOut($"{id}.{nameof(SigOutB)}");
            _scan = new Scan($"{id}.{nameof(Scan)}");
            _diagnosis = new Diagnosis($"{id}.{nameof(Diagnosis)}");
        }

        /// <summary>
        /// Measured once from a default instance and shared by all SetupPackets.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new(() => new SetupPacket().Length());


        [AssignedParameter]
        public Command Command { get => _command; set { _command = value; RaisePropertyChanged(nameof(Command)); } }

        public Channel ChannelA => _channelA;

        public Channel ChannelB => _channelB;

        [AssignedParameter]
        public uint ProgramCount
        {
            get => _programCount;
            set => SetProperty(ref _programCount, value);
        }

        public EventPacket InitEvent => _initEvent;

        [AssignedParameter]
        public ExternalEdgeInput AzExtIn
        {
            get => _azExtIn;
            set => SetProperty(ref _azExtIn, value);
        }

        [AssignedParameter]
        public ExternalEdgeInput LampExtIn
        {
            get => _lampExtIn;
            set => SetProperty(ref _lampExtIn, value);
        }

        [AssignedParameter]
        public ExternalEdgeInput ChartExtIn
        {
            get => _chartExtIn;
            set => SetProperty(ref _chartExtIn, value);
        }

        [AssignedParameter]
        public ExternalEdgeInput StartExtIn
        {
            get => _startExtIn;
            set => SetProperty(ref _startExtIn, value);
        }

        [AssignedParameter]
        public ExternalLevelInput ReadyExtIn
        {
            get => _readyExtIn;
            set => SetProperty(ref _readyExtIn, value);
        }

        [AssignedParameter]
        public ExternalContactOutput ReadyExtOut
        {
            get => _readyExtOut;
            set => SetProperty(ref _readyExtOut, value);
        }

        [AssignedParameter]
        public ExternalContactOutput StartExtOut
        {
            get => _startExtOut;
            set => SetProperty(ref _startExtOut, value);
        }

        [AssignedParameter]
        public ExternalContactOutput DefaultMarkOut
        {
            get => _defaultMarkOut;
            set => SetProperty(ref _defaultMarkOut, value);
        }

        [AssignedParameter]
        public uint ExtoutTime
        {
            get => _extoutTime;
            set => SetProperty(ref _extoutTime, value);
        }

        public SigOut SigOutA => _sigOutA;

        public SigOut SigOutB => _sigOutB;

        public Scan Scan => _scan;

        public Diagnosis Diagnosis => _diagnosis;

        #region IPacket members

        uint IPacket.Code => 590338u;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        /// <summary>
        /// Absolute offsets make each field's position independent of how much the previous call
        /// consumed. Gaps such as bytes 1 to 3 after Command are seeked past. Each nested block
        /// gets a fixed slot: 8 bytes per channel, 16 for InitEvent, 12 per SigOut and 8 for Scan.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.Seek(0).AsByte(() => Command, v => Command = v);
            wrapper.Seek(4).AsComposite(ChannelA);
            wrapper.Seek(12).AsComposite(ChannelB);
            wrapper.Seek(20).AsUInt32(() => ProgramCount, v => ProgramCount = v);
            wrapper.Seek(24).AsComposite(InitEvent);
            // Bytes 40 to 47 hold eight one-byte external input and output modes, with each enum
            // stored in a single byte.
            wrapper.Seek(40).AsByte(() => AzExtIn, v => AzExtIn = v);
            wrapper.Seek(41).AsByte(() => LampExtIn, v => LampExtIn = v);
            wrapper.Seek(42).AsByte(() => ChartExtIn, v => ChartExtIn = v);
            wrapper.Seek(43).AsByte(() => StartExtIn, v => StartExtIn = v);
            wrapper.Seek(44).AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
            wrapper.Seek(45).AsByte(() => ReadyExtOut, v => ReadyExtOut = v);
            wrapper.Seek(46).AsByte(() => StartExtOut,v => StartExtOut = v);
            wrapper.Seek(47).AsByte(() => DefaultMarkOut, v => DefaultMarkOut = v);
            // ExtoutTime takes bytes 48 to 51, so SigOutA begins right after it at 52.
            wrapper.Seek(48).AsUInt32(() => ExtoutTime, v => ExtoutTime = v);
            wrapper.Seek(52).AsComposite(SigOutA);
            wrapper.Seek(64).AsComposite(SigOutB);
            wrapper.Seek(76).AsComposite(Scan);
            wrapper.Seek(84).AsComposite(Diagnosis);
            // Nested blocks are already handled by this point, so handlers see the whole setup,
            // including InitEvent, once it has been read.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        public event Action<IPacket> Updated;

        private void RaiseUpdated() => Updated?.Invoke(this);

        #endregion //IPacket members

    }
}
