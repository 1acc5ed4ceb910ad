/*
 * Defines the packets exchanged over the PDA channel, plus a list of further numeric codes. Each
 * packet derives from HeaderPacket and passes a code that reads back as IPacket.Code. Each
 * overrides Serialize to run the header first, then its own fields through Wrapper getter/setter
 * pairs, then zero padding up to position 824. Several classes choose a different code per
 * constructor and send their fields only under one of those codes, so the constructor used decides
 * the payload. The diagnostic and mark packets pad only when the wrapper is a WriterWrapper.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Sends the header with code 38 and nothing else; everything after the header is padding.
    /// </summary>
    internal class QuerySystemStatusPacket : HeaderPacket
    {
        public QuerySystemStatusPacket()
            : base(38, 0, "QuerySystemStatusPacket")
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // Pads from the current position to 824. For example, if the header ended at position
            // 24, the wrapper receives an 800-byte block of zeros. The setter ignores whatever the
            // wrapper supplies back.
            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => {});
        }
    }
    /// <summary>
    /// Uses code 11 when isOn is true and 12 otherwise, with no payload after the header.
    /// </summary>
    internal class ShutterControlPacket : HeaderPacket
    {
        public ShutterControlPacket(bool isOn)
            : base((uint)(isOn ? 11 : 12), 0,
                   "ShutterControlPacket")
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

                                 int padSize = (int)(824 - wrapper.Position);
                                 wrapper.AsBytes(padSize, () => new byte[padSize], v => {});
        }
    }
    /// <summary>
    /// Uses code 13 when isOn is true and 14 otherwise, header only.
    /// </summary>
    internal class FilterControlPacket : HeaderPacket
    {
        public FilterControlPacket(bool isOn)
            : base((uint)(isOn ? 13 : 14), 0,
                    "FilterControlPacket")
        {
        }


        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    /// <summary>
    /// The three constructors give three codes: 24 with both times left at 0, 44 carrying the two
    /// given times, and 15 or 16 for isDeuteriumLampOn true or false.
    /// </summary>
    internal class DeuteriumLampControlPacket : HeaderPacket
    {
        private uint _deuteriumLampUseTime;

        private uint _deuteriumLampTime;

        public DeuteriumLampControlPacket()
            : base(24, 2, "DeuteriumLampControlPacket")
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        public DeuteriumLampControlPacket(uint deuteriumLampUseTime, uint deuteriumLampTime)
            : base(44, 2, "DeuteriumLampControlPacket")
        {
            _deuteriumLampUseTime = deuteriumLampUseTime;
            _deuteriumLampTime = deuteriumLampTime;
        }

        public DeuteriumLampControlPacket(bool isDeuteriumLampOn)
            : base((uint)(isDeuteriumLampOn ? 15 : 16), 0,
                    "DeuteriumLampControlPacket")
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // Only the code-44 form sends the two time values. Codes 24, 15 and 16 go straight
            // from the header to padding.
            if (44 == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _deuteriumLampUseTime, v => _deuteriumLampUseTime = v);
                wrapper.AsSingle(() => _deuteriumLampTime, v => _deuteriumLampTime = v);
            }

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    /// <summary>
    /// Follows the deuterium packet's pattern with its own codes: 25 without times, 61 with the two
    /// given times, and 17 or 18 for isTungstenLampOn true or false.
    /// </summary>
    internal class TungstenLampControlPacket : HeaderPacket
    {
        private uint _tungstenLampUseTime;

        private uint _tungstenLampTime;

        public TungstenLampControlPacket()
            : base(25, 2, "TungstenLampControlPacket")
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        public TungstenLampControlPacket(uint tungstenLampUseTime, uint tungstenLampTime)
            : base(61, 2, "TungstenLampControlPacket")
        {
            _tungstenLampUseTime = tungstenLampUseTime;
            _tungstenLampTime = tungstenLampTime;
        }

        public TungstenLampControlPacket(bool isTungstenLampOn)
            : base((uint)(isTungstenLampOn ? 17 : 18), 0,
                    "TungstenLampControlPacket")
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // The times are sent only under code 61, which only the two-argument constructor sets.
            if (61 == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _tungstenLampUseTime, v => _tungstenLampUseTime = v);
                wrapper.AsSingle(() => _tungstenLampTime, v => _tungstenLampTime = v);
            }

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    /// <summary>
    /// Sends six remote-signal values under code 63 in a fixed order: the three inputs mark, start
    /// and ready, then the three outputs in the same order.
    /// </summary>
    internal class RemoteControlPacket : HeaderPacket
    {
        private int _markInput;

        private int _startInput;

        private int _readyInput;

        private int _markOutput;

        private int _startOutput;

        private int _readyOutput;

        public RemoteControlPacket(int markInput, int startInput, int readyInput
                                 , int markOutput, int startOutput, int readyOutput)
            : base(63, 6, "RemoteControlPacket")
        {
            _markInput = markInput;
            _startInput = startInput;
            _readyInput = readyInput;
            _markOutput = markOutput;
            _startOutput = startOutput;
            _readyOutput = readyOutput;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            wrapper.AsSingle(() => _markInput, v => _markInput = v);
            wrapper.AsSingle(() => _startInput, v => _startInput = v);
            wrapper.AsSingle(() => _readyInput, v => _readyInput = v);
            wrapper.AsSingle(() => _markOutput, v => _markOutput = v);
            wrapper.AsSingle(() => _startOutput, v => _startOutput = v);
            wrapper.AsSingle(() => _readyOutput, v => _readyOutput = v);

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    /// <summary>
    /// The no-argument constructor gives code 88 with no payload. The bool constructor gives code
    /// 80, and only that form sends the flag.
    /// </summary>
    internal class FaultControlPacket : HeaderPacket
    {
        private bool _isFaultOn;

        public FaultControlPacket()
            : base(88, 0, "FaultControlPacket")
        {
            _isFaultOn = false;
        }

        public FaultControlPacket(bool isFaultOn)
            : base(80, 4, "FaultControlPacket")
        {
            _isFaultOn = isFaultOn;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // Only code 80 carries _isFaultOn; under 88 the header is followed directly by
            // padding.
            if (80 == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _isFaultOn, v => _isFaultOn = v);
            }

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    internal class CalibrationControlPacket : HeaderPacket
    {
        /// <summary>
        /// Always four slots. The constructor copies the caller's array into them, so later changes
        /// to the caller's array do not reach the packet.
        /// </summary>
        private readonly Single[] _calibration = new Single [4];

        #region Конструкторы

        public CalibrationControlPacket(Single[] calibration)
            : base(39, 4, "CalibrationControlPacket")
        {
            // With more than four elements CopyTo throws ArgumentException. With fewer, the
            // trailing slots keep 0.
            calibration.CopyTo(_calibration, 0);
        }

        #endregion

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            wrapper.AsSingle(() => _calibration[0], v => _calibration[0] = v);
            wrapper.AsSingle(() => _calibration[1], v => _calibration[1] = v);
            wrapper.AsSingle(() => _calibration[2], v => _calibration[2] = v);
            wrapper.AsSingle(() => _calibration[3], v => _calibration[3] = v);

            int padSize = (int)(824 - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
    internal class CommandPacket : HeaderPacket
    {
        /// <summary>
        /// Eleven values numbered 0 to 10, with None as 10. Serialize sends the numeric value, so
        /// reordering members changes what goes on the wire.
        /// </summary>
        public enum Mode
        {
            MwContinuousAbsorbanceTransmissionStart = 0,
            PdaCotinuousAbsorbanceTransmissionStart,
            AdContinuousVoltageTransmissionStart,
            MwAbsorbanceTransmissionStop,
            PdaAbsorbanceTransmissionStop,
            AdVoltageTransmissionStop,
            MwIntensityTransmission,
            PdaIntensityTransmission,
            MwAbsorbanceTransmission,
            PdaAbsorbanceTransmission,
            None
        }

        #region Открытые свойства

        /// <summary>
        /// Reads and writes the same _mode the constructor sets, so assigning it changes what the
        /// next Serialize sends.
        /// </summary>
        [ConfigParameter (Alias = "CommandGatherData")]
        public Mode CommandGatherData
        {
            get { return _mode; }
            set { SetProperty (ref _mode, value, "CommandGatherData"); }
        }

        #endregion

        #region Закрытые поля

        private Mode _mode;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Code 48 is fixed here, and 48 is the only code for which Serialize goes past the header.
        /// </summary>
        public CommandPacket (Mode mode)
            : base (48, 1, "CommandPacket")
        {
            _mode = mode;
        }

        #endregion

        #region Переопределенные методы

        public override void Serialize (Wrapper wrapper)
        {
            // Any exception from the header, the mode or the padding is logged with the wrapper
            // position and current mode and is not rethrown.
            try
            {
                base.Serialize (wrapper);

                // Code is truncated to its low byte before the comparison. Any value other than 48
                // ends Serialize after the header, with no mode and no padding.
                int code = (byte) ((IPacket) this).Code;
                if (48 != (code))
                {
                    return;
                }

                // The mode travels as its integer converted to float; for example,
                // PdaAbsorbanceTransmission is 9 and goes out as 9.0. On the way back,
                // Convert.ToInt32 rounds the float to the nearest integer before the cast to Mode.
                wrapper.AsSingle<float> (() => (int) CommandGatherData, v => CommandGatherData = (Mode) Convert.ToInt32 (v));

                int padSize = (int) (824 - wrapper.Position);
                wrapper.AsBytes (padSize, () => new byte [padSize], v => { });
            }
            catch (Exception e)
            {
                EventsLogger.Error (this, e, string.Format ("Position={0}, Cmd={1}", wrapper.Position, _mode));
            }
        }

        #endregion
    }
    /// <summary>
    /// Exposes seven lamp, filter, shutter, leak and wavelength diagnostic values as
    /// [MeasuredParameter] properties under code 46.
    /// </summary>
    internal class DiagnosticPacket : HeaderPacket
    {
        #region Открытые свойства

        [MeasuredParameter(Alias = "DeuteriumLampDiag")]
        public int DeuteriumLampDiag
        {
            get { return _nD2; }
            set { SetProperty(ref _nD2, value, "DeuteriumLampDiag"); }
        }

        [MeasuredParameter(Alias = "TungstenLampDiag")]
        public int TungstenLampDiag
        {
            get { return _nHalogen; }
            set { SetProperty(ref _nHalogen, value, "TungstenLampDiag"); }
        }

        [MeasuredParameter(Alias = "FIDiag")]
        public int FIDiag
        {
            get { return _nF1; }
            set { SetProperty(ref _nF1, value, "FIDiag"); }
        }

        [MeasuredParameter(Alias = "FilterDiag")]
        public int FilterDiag
        {
            get { return _nFilter; }
            set { SetProperty(ref _nFilter, value, "FilterDiag"); }
        }

        [MeasuredParameter(Alias = "ShutterDiag")]
        public int ShutterDiag
        {
            get { return _nShutter; }
            set { SetProperty(ref _nShutter, value, "ShutterDiag"); }
        }

        [MeasuredParameter(Alias = "LeakDiag")]
        public int LeakDiag
        {
            get { return _nLeak; }
            set { SetProperty(ref _nLeak, value, "LeakDiag"); }
        }

        [MeasuredParameter(Alias = "WaveDiag")]
        public int WaveDiag
        {
            get { return _nWavelength; }
            set { SetProperty(ref _nWavelength, value, "WaveDiag"); }
        }

        #endregion
        #region Закрытые поля

        /// <summary>
        /// Field names differ from property names. For example, TungstenLampDiag stores into
        /// _nHalogen and FIDiag into _nF1.
        /// </summary>
        private int _nD2;

        private int _nHalogen;

        private int _nF1;

        private int _nFilter;
        
        private int _nShutter;

        private int _nLeak;

        private int _nWavelength;

        #endregion
        #region Конструкторы

        public DiagnosticPacket()
            : base(46, 6, "DiagnosticPacket")
        {
        }

        #endregion
        #region Переопределенные методы

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // As in CommandPacket, the code is cut to a byte. Anything other than 46 stops right
            // after the header.
            int code = (byte) ((IPacket) this).Code;
            if (46 != (code))
            {
                return;
            }

            // Six of the seven properties pass through the wrapper, in this order. WaveDiag is not
            // part of the payload.
            wrapper.AsSingle(() => DeuteriumLampDiag, v => DeuteriumLampDiag = v);
            wrapper.AsSingle(() => TungstenLampDiag, v => TungstenLampDiag = v);
            wrapper.AsSingle(() => FIDiag, v => FIDiag = v);
            wrapper.AsSingle(() => FilterDiag, v => FilterDiag = v);
            wrapper.AsSingle(() => ShutterDiag, v => ShutterDiag = v);
            wrapper.AsSingle(() => LeakDiag, v => LeakDiag = v);

            // Padding is produced only for a WriterWrapper. With any other wrapper, Serialize ends
            // right after LeakDiag.
            if (wrapper is WriterWrapper)
            {
                int padSize = (int)(824 - wrapper.Position);
                wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
            }
        }

        #endregion
    }
    /// <summary>
    /// Sends one mark-output command under code 79.
    /// </summary>
    internal class MarkOutPacket : HeaderPacket
    {
        /// <summary>
        /// On is 0, Off is 1 and Pulse is 2. As in CommandPacket, the value travels as a float.
        /// </summary>
        public enum Command
        {
            On = 0,
            Off,
            Pulse
        }
        #region Открытые свойства

        /// <summary>
        /// MarkOutC and MarkOutM both read and write _cmd and carry the same "MarkOut" alias. They
        /// differ only in the name passed to SetProperty.
        /// </summary>
        [MeasuredParameter (Alias = "MarkOut")]
        public Command MarkOutC
        {
            get { return _cmd; }
            set { SetProperty (ref _cmd, value, "MarkOutC"); }
        }

        [MeasuredParameter (Alias = "MarkOut")]
        public Command MarkOutM
        {
            get { return _cmd; }
            set { SetProperty (ref _cmd, value, "MarkOutM"); }
        }

        #endregion
        #region Закрытые поля

        private Command _cmd;

        #endregion
        #region Конструкторы

        public MarkOutPacket (Command cmd)
            : base (79, 1, "MarkOutPacket")
        {
            _cmd = cmd;
        }

        #endregion
        #region Переопределенные методы

        public override void Serialize (Wrapper wrapper)
        {
            base.Serialize (wrapper);

            int code = (byte) ((IPacket) this).Code;
            if (79 != (code))
            {
                return;
            }

            // Pulse goes out as 2.0. A value read back is rounded by Convert.ToInt32 and stored as
            // a Command through MarkOutM.
            wrapper.AsSingle<float> (() => (int) MarkOutM, v => MarkOutM = (Command) Convert.ToInt32 (v));

            // Because both properties share _cmd, this passes the decoded value through MarkOutC's
            // setter under the MarkOutC name.
            MarkOutC = MarkOutM;

            // As in DiagnosticPacket, only a WriterWrapper gets the padding.
            if (wrapper is WriterWrapper)
            {
                int padSize = (int) (824 - wrapper.Position);
                wrapper.AsBytes (padSize, () => new byte [padSize], v => { });
            }
        }

        #endregion
    }

    /// <summary>
    /// Реализует создание (сериализация/десериализация) пакетов посылаемых по каналу обмена
    /// </summary>
    internal class PacketSerializer
    {
        /// <summary>
        /// Further channel codes kept as private constants. None of these values matches a code
        /// passed by the packet classes above. Codes 7 to 10 sit just below the 11 to 18 that the
        /// shutter, filter and lamp on/off packets use.
        /// </summary>
        private const int DATA_TYPE_MDARK = 7;
        /// <summary>
        /// Команда сканирования базовой линии
        /// </summary>
        private const int DATA_TYPE_MBLANK = 8;
        /// <summary>
        /// Команда сканирования образца
        /// </summary>
        private const int DATA_TYPE_MSAMPLE = 9;
        /// <summary>
        /// Стоп-команда сканирования
        /// </summary>
        private const int DATA_TYPE_MSTOP = 10;
        /// <summary>
        /// Сброс времени работы лампы д2
        /// </summary>
        private const int DATA_TYPE_D2TIME_RESET = 22;
        /// <summary>
        /// The code after DATA_TYPE_D2TIME_RESET, at 23; by name it belongs with the halogen lamp
        /// time.
        /// </summary>
        private const int DATA_TYPE_HALOGENTIME_RESET = 23;
        /// <summary>
        /// Запрос статуса датчика утечек
        /// </summary>
        private const int DATA_TYPE_LEAK_STATUS = 26;
        /// <summary>
        /// Запрос статуса входного сигнала Ready
        /// </summary>
        private const int DATA_TYPE_RREADY_STATUS = 27;
        /// <summary>
        /// Запрос статуса входного сигнала Start_Run
        /// </summary>
        private const int DATA_TYPE_RSTART_STATUS = 28;
        /// <summary>
        /// Запрос статуса входного сигнала Mark
        /// </summary>
        private const int DATA_TYPE_RMARK_STATUS = 29;
        /// <summary>
        /// Запрос значения для режима входных сигналов
        /// </summary>
        private const int DATA_TYPE_REMOTE_INPUT_RSPEC = 31;
        /// <summary>
        /// Запрос получения данных
        /// </summary>
        private const int DATA_TYPE_EXAD = 32;
        /// <summary>
        /// Запрос для режима получения данных, начать
        /// </summary>
        private const int DATA_TYPE_EXAD_START = 33;
        /// <summary>
        /// Запрос для режима получения данных, остановить
        /// </summary>
        private const int DATA_TYPE_EXAD_STOP = 34;
        /// <summary>
        /// Lies between the EXAD stop code 34 and the noise start code 36.
        /// </summary>
        private const int DATA_TYPE_LTC = 35;
        /// <summary>
        /// Запрос на начало получения данных от расчета шума
        /// </summary>
        private const int DATA_TYPE_NOISE_START = 36;
        /// <summary>
        /// Запрос на окончание  получения данных от расчета шума
        /// </summary>
        private const int DATA_TYPE_NOISE_STOP = 37;
        /// <summary>
        /// Falls between 44, used by the deuterium time packet, and 46, used by DiagnosticPacket.
        /// The related name DATA_TYPE_F1_CHECK_ERROR has code 90.
        /// </summary>
        private const int DATA_TYPE_F1_CHECK = 45;
        /// <summary>
        /// Запрос состояния входных сигналов
        /// </summary>
        private const int DATA_TYPE_REMOTE_INPUT_STATUS = 47;
        /// <summary>
        /// Запись параметров эталонирования
        /// </summary>
        private const int DATA_TYPE_WRITE_REFERENCE_PARA = 59;
        /// <summary>
        /// Write code for the compdrift parameters, one after DATA_TYPE_WRITE_REFERENCE_PARA. The
        /// matching read codes, 74 and 75, are also one apart.
        /// </summary>
        private const int DATA_TYPE_WRITE_COMPDRIFT_PARA = 60;
        /// <summary>
        /// PDA передача значений от расчета шума
        /// </summary>
        private const int DATA_TYPE_NOISE = 62;
        /// <summary>
        /// Чтение параметров эталонирования
        /// </summary>
        private const int DATA_TYPE_READ_REFERENCE_PARA = 74;
        /// <summary>
        /// Read code for the compdrift parameters, fifteen after its write code 60, just as 74 is
        /// fifteen after 59.
        /// </summary>
        private const int DATA_TYPE_READ_COMPDRIFT_PARA = 75;
        /// <summary>
        /// Неверный код команды
        /// </summary>
        private const int DATA_TYPE_COMMAND_ERROR = 76;
        /// <summary>
        /// Ошибка в параметрах команды
        /// </summary>
        private const int DATA_TYPE_PARAMETER_ERROR = 77;
        /// <summary>
        /// Сканирование базовой линии и сброс данных
        /// </summary>
        private const int DATA_TYPE_AUTOZERO = 78;

        /// <summary>
        /// Codes 83 to 87 form one unbroken run. The first two name the deuterium and tungsten lamp
        /// times, and the third names the calibration parameters.
        /// </summary>
        private const int DATA_TYPE_SET_D2LAMP_TIME_FAIL = 83;
        private const int DATA_TYPE_SET_TUNGSTENLAMP_TIME_FAIL = 84;
        private const int DATA_TYPE_WRITE_CAL_PARA_FAIL = 85;
        private const int DATA_TYPE_MEASURING = 86;
        private const int DATA_TYPE_OVERFLOW = 87;
        /// <summary>
        /// Команда шагов выходного сигнала Mark для DA диаграммы
        /// </summary>
        private const int DATA_TYPE_DA_CHART_MARK = 89;
        /// <summary>
        /// The highest code in the list, one after DATA_TYPE_DA_CHART_MARK.
        /// </summary>
        private const int DATA_TYPE_F1_CHECK_ERROR = 90;
    }
}
