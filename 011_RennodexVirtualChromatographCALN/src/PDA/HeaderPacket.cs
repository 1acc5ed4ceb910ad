using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Заголовок
    /// </summary>
    internal class HeaderPacket : NotifyPropertyChanged, IPDAPacket
    {
        /// <summary>
        /// This is the value reported as IPacket.MaxLength for every packet derived from this
        /// header.
        /// </summary>
        public const int FrameSize = 824;

        /// <summary>
        /// Идентификатор PDA
        /// </summary>
        private const string FromIdOut = "0x00";

        /// <summary>
        /// Идентификатор хоста
        /// </summary>
        private const string ToIdOut = "0x20";

        /// <summary>
        /// Размер заголовка, содержащего только код и размер данных.
        /// </summary>
        private const int FrameHeaderSize = 24;

        /// <summary>
        /// Тип сообщения - подключение
        /// </summary>
        protected const byte FrameConnect = 0;

        /// <summary>
        /// Тип сообщения - интенсивность образца выходного луча
        /// </summary>
        public const byte FrameIntensityDark = 1;

        /// <summary>
        /// Отклик не используеться в PDA!
        /// В оригинальном PDA тип описан как обязательный,
        /// Прошивка не умеет использовать этот тип и не отправляет его на хост!
        /// </summary>
        public const byte FrameAbsorbanceDark = 2;

        /// <summary>
        /// Тип сообщения - интенсивность образца выходного луча
        /// </summary>
        public const byte FrameIntensityBlank = 3;

        /// <summary>
        /// Отклик не используеться в PDA!
        /// В оригинальном PDA тип описан как не обязательный,
        /// Прошивка не умеет использовать этот тип и не отправляет его на хост!
        /// </summary>
        public const byte FrameAbsorbanceBlank = 4;

        /// <summary>
        /// Тип сообщения - интенсивность образца выходного луча
        /// </summary>
        public const byte FrameIntensitySample = 5;

        /// <summary>
        /// Отклик не используеться в PDA!
        /// В оригинальном PDA тип описан как не обязательный,
        /// Прошивка не умеет использовать этот тип и не отправляет его на хост!
        /// </summary>
        public const byte FrameAbsorbanceSample = 6;

        /// <summary>
        /// Тип сообщения - затвор открыт
        /// </summary>
        protected const byte FrameShutterOn = 11;

        /// <summary>
        /// Тип сообщения - затвор закрыт
        /// </summary>
        protected const byte FrameShutterOff = 12;

        /// <summary>
        /// Тип сообщения - фильтр включен
        /// </summary>
        protected const byte FrameFilterOn = 13;

        /// <summary>
        /// Тип сообщения - фильтр выключен
        /// </summary>
        protected const byte FrameFilterOff = 14;

        /// <summary>
        /// Тип сообщения - лампа дейтирия включен
        /// </summary>
        protected const byte FrameDeuteriumLampOn = 15;

        /// <summary>
        /// Тип сообщения - лампа дейтирия выключен
        /// </summary>
        protected const byte FrameDeuteriumLampOff = 16;

        /// <summary>
        /// Тип сообщения - лампа вольфрама включен
        /// </summary>
        protected const byte FrameTungstenLampOn = 17;

        /// <summary>
        /// Тип сообщения - лампа вольфрама выключен
        /// </summary>
        protected const byte FrameTungstenLampOff = 18;

        /// <summary>
        /// Тип сообщения - ширина щели монохроматора
        /// </summary>
        protected const byte FrameSlit = 19;

        /// <summary>
        /// Тип сообщения - время работы лампы дейтирия
        /// </summary>
        protected const byte FrameDeuteriumLampStatus = 24;

        /// <summary>
        /// Тип сообщения - время работы лампы вольфрама
        /// </summary>
        protected const byte FrameTungstenLampStatus = 25;

        /// <summary>
        /// Тип сообщения - калибровка длин волн
        /// </summary>
        private const byte FrameCalibrationParameters = 30;

        /// <summary>
        /// Тип сообщения - запуск процедуры самодиагностики системы
        /// </summary>
        protected const byte FrameSystemStatus = 38;

        /// <summary>
        /// Тип сообщения - сохранить параметры калибровки
        /// </summary>
        protected const byte FrameWriteCalibrationParameters = 39;

        /// <summary>
        /// Тип сообщения - чтение параметров сбора данных
        /// </summary>
        protected const byte FrameReadDataParameters = 40;

        /// <summary>
        /// Тип сообщения - установка параметров сбора данных
        /// </summary>
        protected const byte FrameWriteDataParameters = 41;

        /// <summary>
        /// Тип сообщения - время работы ламп
        /// </summary>
        private const byte FrameLampTime = 42;

        /// <summary>
        /// Тип сообщения - сбросить статус неисправностей
        /// </summary>
        private const byte FrameLampStatus = 43;

        /// <summary>
        /// Тип сообщения - установка времени работы лампы дейтирия
        /// </summary>
        protected const byte FrameSetDeuteriumLampTimes = 44;

        /// <summary>
        /// Тип сообщения - диагностика системы
        /// </summary>
        protected const byte FrameDiagnostics = 46;

        /// <summary>
        /// Тип сообщения - отправка данных на терминал
        /// </summary>
        protected const byte FrameSendDataCommand = 48;

        /// <summary>
        /// Multiwavelength intensity type, paired with FrameMwAbsorbanceSample.
        /// </summary>
        protected const byte FrameMwIntensitySample = 49;

        /// <summary>
        /// Тип сообщения - пакет данных оптической плотности в многоволновом режиме
        /// </summary>
        public const byte FrameMwAbsorbanceSample = 50;

        /// <summary>
        /// Тип сообщения - запись количества анализируемых longs и длин волн
        /// </summary>
        protected const byte FrameWriteSw1Parameters = 51;

        /// <summary>
        /// Тип сообщения - запись длин волн
        /// </summary>
        protected const byte FrameWriteSw2Parameters = 52;

        /// <summary>
        /// Тип сообщения - запись количества анализируемых диапазонов и длин волн
        /// </summary>
        protected const byte FrameWriteDa1Parameters = 53;

        /// <summary>
        /// Тип сообщения - запись длин волн
        /// </summary>
        protected const byte FrameWriteDa2Parameters = 54;

        /// <summary>
        /// Тип сообщения - установка параметров сбора данных в режиме реального времени
        /// </summary>
        protected const byte FrameWriteRtParameters = 55;

        /// <summary>
        /// Тип сообщения - установка параметров выходного фильтра
        /// </summary>
        protected const byte FrameWriteFilterPara = 56;

        /// <summary>
        /// Тип сообщения - Установка параметров сбора многоволновых данных
        /// </summary>
        protected const byte FrameWriteMwParameters = 57;

        /// <summary>
        /// Тип сообщения - установка параметров калибровки стандартного сигнала
        /// </summary>
        protected const byte FrameWriteStPara = 58;

        /// <summary>
        /// Тип сообщения - установка времени работы лампы вольфрама
        /// </summary>
        protected const byte FrameSetTungstenLampTimes = 61;

        /// <summary>
        /// Тип сообщения - данные команды
        /// </summary>
        protected const byte FrameRemoteInputWspec = 63;

        /// <summary>
        /// Тип сообщения - чтение количества анализируемых longs и длин волн
        /// </summary>
        protected const byte FrameReadSw1Parameters = 66;

        /// <summary>
        /// Тип сообщения - чтение длин волн
        /// </summary>
        protected const byte FrameReadSw2Parameters = 67;

        /// <summary>
        /// Тип сообщения - чтение параметров  дейтеривых длин волн
        /// </summary>
        protected const byte FrameReadDa1Parameters = 68;

        /// <summary>
        /// Тип сообщения - чтение времени дейтеривых длинн волн
        /// </summary>
        protected const byte FrameReadDa2Parameters = 69;

        /// <summary>
        /// Тип сообщения - чтение параметров сбора данных в режиме реального времени
        /// </summary>
        protected const byte FrameReadRtParameters = 70;

        /// <summary>
        /// Тип сообщения - чтение параметров выходного фильтра
        /// </summary>
        protected const byte FrameReadFilterPara = 71;

        /// <summary>
        /// Тип сообщения - чтение параметров многоволнового режима сбора данных
        /// </summary>
        protected const byte FrameReadMwParameters = 72;

        /// <summary>
        /// Тип сообщения - чтение параметров калибровки стандартного сигнала
        /// </summary>
        protected const byte FrameReadStPara = 73;

        /// <summary>
        /// Тип сообщения - маркер времени
        /// </summary>
        protected const byte FrameMarkOut = 79;

        /// <summary>
        /// Тип сообщения - неисправностей нет
        /// </summary>
        protected const byte FrameFault = 80;

        /// <summary>
        /// Тип сообщения - чтение параметров маркера времени
        /// </summary>
        protected const byte FrameReadMarkerPara = 81;

        /// <summary>
        /// Тип сообщения - установка параметров маркера времени
        /// </summary>
        protected const byte FrameWriteMarkerPara = 82;

        /// <summary>
        /// Тип сообщения - ошибки диагностики
        /// </summary>
        protected const byte FrameFaultStatus = 88;

        /// <summary>
        /// Тип сообщения - информация о статусе
        /// </summary>
        protected const byte FrameStatusInfo = 91;

        /// <summary>
        /// Overwritten by Init, so each subclass reports its own name through IComposite.Id.
        /// </summary>
        private string _id = "HeaderPacket";

        /// <summary>
        /// Holds the message type code. On read it takes the code from the stream, which
        /// ConnectPacket checks afterwards.
        /// </summary>
        private uint _code;

        private string _fromId;

        string IComposite.Id
        {
            get { return _id; }
        }

        uint IPacket.Code
        {
            get { return _code; }
        }

        [IgnoreParameter]
        public uint Code
        {
            get { return _code; }
        }

        long IPacket.MaxLength
        {
            get { return FrameSize; }
        }

        /// <summary>
        /// The same method both writes and reads. The getter lambdas supply outgoing values, and
        /// the setter lambdas store incoming ones. The field order is the wire layout. With 5 bytes
        /// per string it is 4 + 4 + 4 + 5 + 5 + 2 = 24, which matches FrameHeaderSize. Reordering,
        /// adding or removing a field shifts every later byte and every derived packet.
        /// </summary>
        public virtual void Serialize(Wrapper wrapper)
        {
            // The type code goes first, so a reader can tell the message kind before the rest.
            wrapper.AsUInt32(()=>_code, v=>_code = v);

            // The DataSize setter is private, so this read path and Init are the only places it
            // changes.
            wrapper.AsUInt32(() => DataSize, v => DataSize = v);

            // Outgoing headers always carry 0 here. An incoming value is kept in DataStart.
            wrapper.AsUInt32(()=>0u, v=>DataStart = v);

            // The PDA id is always sent as the sender. On read, the received sender id is stored
            // and exposed as IPDAPacket.FromId.
            wrapper.AsString(5, () => FromIdOut, v => _fromId = v);

            // The host id is always sent as the receiver. On read the value is discarded.
            wrapper.AsString(5, () => ToIdOut, v => {});

            // A trailing 16-bit field that is always written as 0 and ignored on read.
            wrapper.AsUInt16(()=>0u, v=>{});
        }

        /// <summary>
        /// Размер пакета с данными.
        /// </summary>
        [IgnoreParameter]
        public uint DataSize { get; private set; }

        /// <summary>
        /// Счетчик
        /// </summary>
        [IgnoreParameter]
        public uint Count { get; internal set; }

        /// <summary>
        /// Число, которое мы отправили обратно на хост
        /// </summary>
        [IgnoreParameter]
        public uint DataStart { get; private set; }

        /// <summary>
        /// Идентификатор отправителя
        /// </summary>
        [IgnoreParameter]
        string IPDAPacket.FromId
        {
            // Stays null until a header has been read.
            get { return _fromId; }
        }

        /// <summary>
        /// This is the one setup path for both constructors. It resets Count to 0, so a new packet
        /// starts counting from zero.
        /// </summary>
        protected void Init(uint code, uint dataSize, string id)
        {
            _code = code;
            DataSize = dataSize;
            _id = id;

            // ConnectPacket increments this counter while reading, so it must start at 0.
            Count = 0;
        }

        public HeaderPacket(uint code, uint dataSize, string id)
        {
            Init(code, dataSize, id);
        }

        public HeaderPacket()
        {
            // Code 0 equals FrameConnect, so a default header carries the connect type code.
            Init(0, 0, "HeaderPacket");
        }
    }
}
