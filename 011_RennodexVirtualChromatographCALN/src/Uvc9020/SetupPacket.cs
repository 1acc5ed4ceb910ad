/*
 * Holds the full device setup and maps it to a binary packet at fixed byte offsets. It covers a
 * command byte, two channel blocks and the program line count. It also covers an initial event,
 * external input and output settings, the extra-output duration, two signal outputs, and scan and
 * diagnosis blocks. Scalar settings go through SetProperty. The seven nested composites are
 * created once in the constructor, exposed read-only and serialized in place through AsComposite.
 * Every field is placed with Seek, so the call order does not move fields, but each nested block
 * has to fit before the next offset.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class SetupPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        /// <summary>
        /// Built on first use from a default instance, which also constructs all seven nested
        /// blocks.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SetupPacket().Length());

        uint IPacket.Code => 590338;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Command takes byte 0 and the next field starts at offset 4, so bytes 1 to 3 are not
            // written by this method.
            wrapper.Seek(0).AsByte(() => Command, v => Command = v);
            // Each channel block gets 8 bytes: ChannelA from 4 to 12, ChannelB from 12 to 20.
            wrapper.Seek(4).AsComposite(ChannelA);
            wrapper.Seek(12).AsComposite(ChannelB);
            // ProgramCount fills 20 to 24, directly before InitEvent.
            wrapper.Seek(20).AsUInt32(() => ProgramCount, v => ProgramCount = v);
            // The InitEvent slot runs from 24 to 40, which is 16 bytes. The calls in
            // EventPacket.Serialize cover 14 of them if its single and 16-bit values take their
            // usual 4 and 2 bytes.
            wrapper.Seek(24).AsComposite(InitEvent);
            // Offsets 40 to 47 hold one byte each for the four edge inputs, the level input and
            // the three contact outputs.
            wrapper.Seek(40).AsByte(() => AzExtIn, v => AzExtIn = v);
            wrapper.Seek(41).AsByte(() => LampExtIn, v => LampExtIn = v);
            wrapper.Seek(42).AsByte(() => ChartExtIn, v => ChartExtIn = v);
            wrapper.Seek(43).AsByte(() => StartExtIn, v => StartExtIn = v);
            wrapper.Seek(44).AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
            wrapper.Seek(45).AsByte(() => ReadyExtOut, v => ReadyExtOut = v);
            wrapper.Seek(46).AsByte(() => StartExtOut, v => StartExtOut = v);
            wrapper.Seek(47).AsByte(() => DefaultMarkOut, v => DefaultMarkOut = v);
            // ExtoutTime fills 48 to 52, the gap before SigOutA.
            wrapper.Seek(48).AsUInt32(() => ExtoutTime, v => ExtoutTime = v);
            // SigOutA and SigOutB get 12 bytes each (52 to 64, 64 to 76), and Scan gets 8 bytes
            // (76 to 84). Diagnosis starts at 84 and is last, so no following offset bounds its
            // size.
            wrapper.Seek(52).AsComposite(SigOutA);
            wrapper.Seek(64).AsComposite(SigOutB);
            wrapper.Seek(76).AsComposite(Scan);
            wrapper.Seek(84).AsComposite(Diagnosis);
        }

        private Command _command;
        /// <summary>
        /// The nested blocks are readonly and only filled, never replaced, so the references the
        /// getters hand out stay the same for the life of the packet.
        /// </summary>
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

        /// <summary>Команда управления </summary>
        [ModeParameter]
        public Command Command
        {
            get { return _command; }
            // Unlike the other setters, this assigns the value and raises PropertyChanged
            // directly, so a notification goes out on every assignment, even of the same value.
            set
            {
                _command = value;
                RaisePropertyChanged(nameof(Command));
            }
        }

        /// <summary>Канал регистрации "А"</summary>
        public Channel ChannelA
        {
            get { return _channelA; }
        }

        /// <summary>Канал регистрации "В"</summary>
        public Channel ChannelB
        {
            get { return _channelB; }
        }

        /// <summary>Число строк в программе "Авто"</summary>
        [ModeParameter]
        public uint ProgramCount
        {
            get { return _programCount; }
            set { SetProperty(ref _programCount, value); }
        }

        /// <summary>Событие, вносимое в начало ХП при инициализации прибора</summary>
        public EventPacket InitEvent
        {
            get { return _initEvent; }
        }

        #region ExternalEdgeInput
        /// <summary>Внешний вход задания учета лампы и нормировки баланса (кроме строк события)</summary>
        [ModeParameter]
        public ExternalEdgeInput AzExtIn
        {
            get { return _azExtIn; }
            set { SetProperty(ref _azExtIn, value); }
        }

        /// <summary>Внешний вход задания учета лампы (кроме строк события)</summary>
        [ModeParameter]
        public ExternalEdgeInput LampExtIn
        {
            get { return _lampExtIn; }
            set { SetProperty(ref _lampExtIn, value); }
        }

        /// <summary>Внешний вход запуска схемы САВПФ</summary>
        [ModeParameter]
        public ExternalEdgeInput ChartExtIn
        {
            get { return _chartExtIn; }
            set { SetProperty(ref _chartExtIn, value); }
        }

        /// <summary>Внешний вход запуска прогр.до окончания хр.</summary>
        [ModeParameter]
        public ExternalEdgeInput StartExtIn
        {
            get { return _startExtIn; }
            set { SetProperty(ref _startExtIn, value); }
        }
        #endregion

        #region ExternalLevelInput
        /// <summary>Внешний вход готовности к запуску прогр.</summary>
        [ModeParameter]
        public ExternalLevelInput ReadyExtIn
        {
            get { return _readyExtIn; }
            set { SetProperty(ref _readyExtIn, value); }
        }
        #endregion

        #region ExternalContactOutput
        /// <summary>Внешний выход готовности</summary>
        [ModeParameter]
        public ExternalContactOutput ReadyExtOut
        {
            get { return _readyExtOut; }
            set { SetProperty(ref _readyExtOut, value); }
        }

        /// <summary>Внешний выход запуска</summary>
        [ModeParameter]
        public ExternalContactOutput StartExtOut
        {
            get { return _startExtOut; }
            set { SetProperty(ref _startExtOut, value); }
        }

        /// <summary>Внешний выход метки события</summary>
        [ModeParameter]
        public ExternalContactOutput DefaultMarkOut
        {
            get { return _defaultMarkOut; }
            set { SetProperty(ref _defaultMarkOut, value); }
        }
        #endregion

        /// <summary>Длительность экстравыхода</summary>
        [ModeParameter]
        public uint ExtoutTime
        {
            get { return _extoutTime; }
            set { SetProperty(ref _extoutTime, value); }
        }

        /// <summary>Первый сигнальный выход</summary>
        public SigOut SigOutA
        {
            get { return _sigOutA; }
        }

        /// <summary>Второй сигнальный выход</summary>
        public SigOut SigOutB
        {
            get { return _sigOutB; }
        }

        /// <summary>Пакет параметров режима ПОИСК ЛС</summary>
        public Scan Scan
        {
            get { return _scan; }
        }

        /// <summary>ДИАГНОСТИКА</summary>
        public Diagnosis Diagnosis
        {
            get { return _diagnosis; }
        }

        /// <summary>
        /// Each nested block gets the parent id plus a dotted suffix; the default gives
        /// "SetupPacket.ChannelA" and so on, keeping ids distinct across blocks and across
        /// differently named setup packets.
        /// </summary>
        public SetupPacket(string id = "SetupPacket")
        {
            _id = id;

            _channelA = new Channel(id + ".ChannelA");
            _channelB = new Channel(id + ".ChannelB");
            _initEvent = new EventPacket(id + ".InitEvent");
            _sigOutA = new SigOut(id + ".SigOutA");
            _sigOutB = new SigOut(id + ".SigOutB");
            _scan = new Scan(id + ".Scan");
            _diagnosis = new Diagnosis(id + ".Diagnosis");
        }
    }
}
