/*
 * Models the setup packet with code 0x906402, which carries a command, a program count, an initial
 * event, temperature limits, external input and output settings, default valve and mark-out
 * states, an output time and a diagnosis block. Every field is placed by Seek at an absolute
 * offset. The two nested objects write into the same wrapper, so their bytes fall between the
 * outer offsets. The constructor creates both nested objects and gives them ids built from the
 * packet's own id.
 */
using System;
using System.Runtime.CompilerServices;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class SetupPacket : NotifyPropertyChanged, IPacket
    {
        #region MaxLength
        /// <summary>
        /// Building the default instance creates the nested objects. Serializing it also runs
        /// EventPacket's logging.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SetupPacket().Length());
        #endregion

        #region Code

        uint IPacket.Code => 0x906402;

        /// <summary>
        /// MaxLength is the serialized size of a default instance, taken once and cached.
        /// </summary>
        long IPacket.MaxLength => MaxLength.Value;
        #endregion

        #region Id

        private readonly string _id;
        string IComposite.Id => _id;
        #endregion

        #region IComposite Members

        /// <summary>
        /// Offsets count from the wrapper's Position 0. Each Seek must be at or beyond the current
        /// Position, so a field that grows past the next offset makes the following Seek throw.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.Seek(0).AsByte(()=> Command, v => Command = v);
            wrapper.Seek(4).AsUInt32(()=> ProgramCount, v => ProgramCount = v);
            // The initial event fills the space from 8 up to the Seek(20) that follows, and its
            // fields start at the shared Position.
            wrapper.Seek(8).AsComposite(InitEvent);
            wrapper.Seek(20).AsSingle(() => MaxTemperature, v => MaxTemperature = v);
            wrapper.Seek(24).AsSingle(() => MinTemperature, v => MinTemperature = v);
            // Offsets 28 to 31 hold four single-byte enum fields with no padding between them.
            wrapper.Seek(28).AsByte(() => StartExtIn, v => StartExtIn = v);
            wrapper.Seek(29).AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
            wrapper.Seek(30).AsByte(() => StartExtOut, v => StartExtOut = v);
            wrapper.Seek(31).AsByte(() => ReadyExtOut, v => ReadyExtOut = v);
            wrapper.Seek(32).AsByte(() => DefaultValveI, v => DefaultValveI = v);
            wrapper.Seek(33).AsByte(() => DefaultValveII, v => DefaultValveII = v);
            wrapper.Seek(34).AsByte(() => DefaultMarkOut, v => DefaultMarkOut = v);
            // DefaultMarkOut sits at 34, and Seek(36) skips the bytes after it before the 32-bit
            // ExtoutTime.
            wrapper.Seek(36).AsUInt32(() => ExtoutTime, v => ExtoutTime = v);
            // The diagnosis block is last, so its length decides the length of the whole packet.
            wrapper.Seek(40).AsComposite(Diagnosis);
        }
        #endregion
        #region Command property

        private Command _command;
        [ModeParameter]
        public Command Command
        {
            get { return _command; }
            // Unlike the other setters here, this one raises PropertyChanged on every assignment,
            // without going through SetProperty.
            set
            {
                _command = value;
                RaisePropertyChanged(nameof(Command)); 
            }
        }
        #endregion

        #region ProgramCount property

        private uint _programCount;

        [ModeParameter]
        public uint ProgramCount
        {
            get { return _programCount; }
            set { SetProperty(ref _programCount, value); }
        }
        #endregion

        #region InitEvent
        /// <summary>
        /// The nested objects are readonly and exposed without setters, so deserializing changes
        /// their fields and never replaces the instances.
        /// </summary>
        private readonly EventPacket _initEvent;

        public EventPacket InitEvent => _initEvent;
        #endregion
        #region MaxTemperature property

        private float _maxTemperature;
        [ModeParameter]
        public float MaxTemperature
        {
            get { return _maxTemperature; }
            set { SetProperty(ref _maxTemperature, value); }
        }
        #endregion

        #region MinTemperature property

        private float _minTemperature;
        [ModeParameter]
        public float MinTemperature
        {
            get { return _minTemperature; }
            set { SetProperty(ref _minTemperature, value); }
        }
        #endregion

        #region StartExtIn property

        private InputEdge _startExtIn;
        [ModeParameter]
        public InputEdge StartExtIn
        {
            get { return _startExtIn; }
            set { SetProperty(ref _startExtIn, value); }
        }
        #endregion

        #region ReadyExtIn property

        private InputLevel _readyExtIn;
        [ModeParameter]
        public InputLevel ReadyExtIn
        {
            get { return _readyExtIn; }
            set { SetProperty(ref _readyExtIn, value); }
        }
        #endregion

        #region StartExtOut property

        private ContactState _startExtOut;
        [ModeParameter]
        public ContactState StartExtOut
        {
            get { return _startExtOut; }
            set { SetProperty(ref _startExtOut, value); }
        }
        #endregion

        #region ReadyExtOut property

        private ContactState _readyExtOut;
        [ModeParameter]
        public ContactState ReadyExtOut
        {
            get { return _readyExtOut; }
            set { SetProperty(ref _readyExtOut, value); }
        }
        #endregion

        #region DefaultValveI property

        private byte _defaultValveI;
        [ModeParameter]
        public byte DefaultValveI
        {
            get { return _defaultValveI; }
            set { SetProperty(ref _defaultValveI, value); }
        }
        #endregion

        #region DefaultValveII property

        private byte _defaultValveIi;
        [ModeParameter]
        public byte DefaultValveII
        {
            get { return _defaultValveIi; }
            set { SetProperty(ref _defaultValveIi, value); }
        }
        #endregion

        #region DefaultMarkOut property

        private ContactState _defaultMarkOut;
        [ModeParameter]
        public ContactState DefaultMarkOut
        {
            get { return _defaultMarkOut; }
            set { SetProperty(ref _defaultMarkOut, value); }
        }
        #endregion

        #region ExtoutTime property

        private uint _extoutTime;
        [ModeParameter]
        public uint ExtoutTime
        {
            get { return _extoutTime; }
            set { SetProperty(ref _extoutTime, value); }
        }
        #endregion
        #region Diagnosis property

        private readonly Diagnosis _diagnosis;
        public Diagnosis Diagnosis => _diagnosis;
        #endregion
        #region Constructors

        /// <summary>
        /// With the default id, the children are named "SetupPacket.Diagnosis" and
        /// "SetupPacket.InitEvent".
        /// </summary>
        public SetupPacket(string id = "SetupPacket")
        {
            _id = id;
            _diagnosis = new Diagnosis($"{id}.Diagnosis");
            _initEvent = new EventPacket($"{id}.InitEvent");
        }
        #endregion
    }
}
