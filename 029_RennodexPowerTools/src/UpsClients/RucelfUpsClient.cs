using System;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.ModBus.Master;
using Rennodex.Panel.Common.Communication;
using PanelThreadHelper = Rennodex.Panel.Common.Primitives.Helpers.PanelThreadHelper;
using System.Text;

namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// ИБП Ruckelf RUS-UPS-N-900. Протокол ModBus RTU: 9600 8N1, адрес ведомого 1,
    /// команда 0x02 (Read Input Status) count=96 и команда 0x04 (Read Input Registers) count=78.
    /// Входы: 82 = Abnormal input (питание от сети есть, если неактивен), 59 = Battery voltage low,
    /// 52 = Battery disconnected, 70 = End of discharge, 83 = Abnormal bypass. Регистры: 12 — напряжение
    /// сети (x0,1 В), 18 — частота (x0,1 Гц), 55 — заряд АКБ, 49 — напряжение АКБ (x0,1 В),
    /// 51 — ток АКБ (x0,1 А), 54 — остаток времени работы (мин). Если ИБП не отвечает на адрес 1,
    /// адрес задается в меню ИБП на клавиатуре.
    /// </summary>
    public class RucelfUpsClient : IUpsClient
    {
        /// <summary>
        /// The serial line carries both the ModBus frames and the Megatec probe; the baud rate is
        /// switched on it without reopening.
        /// </summary>
        private readonly ClientCom _client;
        private readonly ModBusMaster _modBusMaster;
        /// <summary>
        /// Generation token for the polling thread: a new value on every connect and null on
        /// Dispose makes a running Work loop exit.
        /// </summary>
        private volatile string _hash;
        /// <summary>
        /// Consecutive failed poll cycles; reset on connect and on every fully successful exchange.
        /// </summary>
        private int _missedResponses;

        private const byte DefaultAddress = 1;
        private const byte MaxAddress = 8;

        private const ushort IdentRegister = 0x8000;
        private const ushort IdentMarker = 0xAAAA;
        private const ushort InputsCount = 96;
        private const ushort RegistersCount = 78;

        // Вход 82 = Abnormal input — питание от сети есть,
        // если вход неактивен
        private const int MainInputFailInput = 82;
        // Регистры: 12 — напряжение сети, 18 — частота, 55 — заряд АКБ
        private const int MainInputVoltageRegister = 12;
        private const int MainInputFrequencyRegister = 18;
        private const int BatteryCapacityRegister = 55;

        /// <summary>
        /// After this many failed cycles in a row the supply is reported absent, so one lost frame
        /// does not clear UpsPresent.
        /// </summary>
        private const int MaxMissedResponses = 3;
        /// <summary>Период отчета в журнал об обмене по результату</summary>
        private static readonly TimeSpan ExchangeLogInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The last logged exchange summary; an identical summary is logged again only after
        /// ExchangeLogInterval. Null forces the next one to be logged.
        /// </summary>
        private string _lastExchangeState;
        private DateTime _lastExchangeLog;
        /// <summary>Время ожидания ответа на пробу Megatec</summary>
        private const int MegatecProbeTimeout = 1000;
        /// <summary>
        /// Период пробы повышенной детализации при молчании порта: сканирование адресов
        /// на ModBus и проба Megatec Q1. В обычный период опроса
        /// порт открыт только на 8N1
        /// </summary>
        private static readonly TimeSpan SilenceProbeInterval = TimeSpan.FromMinutes(10);
        /// <summary>
        /// MinValue makes the first silence after a connect probe at once.
        /// </summary>
        private DateTime _lastSilenceProbe;
        private const int ModBusBaudRate = 9600;
        private const int MegatecBaudRate = 2400;

        /// <summary>
        /// Входящие данные в порядке поступления — кадры ModBus и ответ на пробу Megatec.
        /// Собираются обработчиком событий порта, разносятся по потребителям (обмен ModBus,
        /// проба Megatec) методами <see cref="TakeReceived"/> и <see cref="IsReceived"/>
        /// </summary>
        private readonly StringBuilder _received = new StringBuilder();
        private readonly object _receivedSync = new object();
        /// <summary>
        /// Returned by TakeReceived when nothing arrived; callers compare with it to tell a silent
        /// port from a bad reply.
        /// </summary>
        private const string NothingReceived = "-";

        public UpsClientData Data { get; private set; } = new UpsClientData();

        public RucelfUpsClient(string port)
        {
            _client = new ClientCom();
            _client.Port = port;
            _client.BaudRate = ModBusBaudRate;
            _client.RtsEnable = false;
            _client.DataReceived2 += ClientDataReceived;
            _modBusMaster = new ModBusMaster(_client, DefaultAddress);
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            _client.Open();
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            EventsLogger.Info(this, "Rucelf: порт " + _client.Port + " закрыт");
            SetUpsAbsent();
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            // Connecting starts a new generation, so any earlier polling thread stops and the
            // counters and log throttle start from scratch.
            EventsLogger.Info(this, $"Rucelf: порт {_client.Port} открыт, {ModBusBaudRate} 8N1, адрес {_modBusMaster.TargetDeviceId}, {_client.DescribeLines()}");
            _hash = Guid.NewGuid().ToString();
            _missedResponses = 0;
            _lastExchangeState = null;
            _lastSilenceProbe = DateTime.MinValue;
            // Each connect starts its own thread, which checks the hash captured here.
            StartWorking();
        }

        private void ClientDataReceived(Client client, ArraySegment<byte> data)
        {
            // The port event runs on a different thread from Work, so the buffer is shared under a
            // lock.
            lock (_receivedSync)
            {
                for (int i = data.Offset; i < data.Offset + data.Count; i++)
                {
                    // Bytes are kept as hex text, each followed by a space; for example 28 31 0D
                    // is stored as "28 31 0D ".
                    _received.Append(data.Array[i].ToString("X2")).Append(' ');
                }
            }
        }

        /// <summary>Забирает накопленные входящие данные, возвращает <see cref="NothingReceived"/> при отсутствии</summary>
        private string TakeReceived()
        {
            lock (_receivedSync)
            {
                // Drops the trailing space. The buffer is always cleared, so each exchange sees
                // only the bytes that arrived after the previous Take.
                var result = _received.Length == 0 ? NothingReceived : _received.ToString(0, _received.Length - 1);
                _received.Clear();
                return result;
            }
        }

        /// <summary>Проверяет, пришел ли хотя бы один байт с заданным значением</summary>
        private bool IsReceived(byte value)
        {
            // The trailing space keeps the match on byte boundaries, so "0D " cannot match the
            // middle of a pair such as "10 D...".
            var token = value.ToString("X2") + " ";
            lock (_receivedSync)
            {
                return _received.ToString().Contains(token);
            }
        }

        /// <summary>
        /// Повышенная детализация при молчании порта (не чаще <see cref="SilenceProbeInterval"/>):
        /// сначала сканирование адресов на ModBus, если ни один адрес не ответил — проба
        /// другого протокола Megatec Q1 на 2400 8N1
        /// </summary>
        private void ProbeSilence()
        {
            var now = DateTime.Now;
            // The probe blocks the polling thread with up to eight requests and a one-second
            // Megatec wait, so it is rate-limited.
            if (now - _lastSilenceProbe < SilenceProbeInterval)
            {
                return;
            }
            // The timestamp is set before probing, so a probe that throws still counts toward the
            // interval.
            _lastSilenceProbe = now;

            if (FindAddress())
            {
                return;
            }
            ProbeMegatec();
        }

        /// <summary>
        /// Идентификация каждого адреса чтением регистров (04, 8000).
        /// На нужный адрес опрос переключается без переоткрытия порта
        /// </summary>
        private bool FindAddress()
        {
            var current = _modBusMaster.TargetDeviceId;
            // The current address is skipped because the failed poll has just tried it.
            for (byte address = 1; address <= MaxAddress; address++)
            {
                if (address == current)
                {
                    continue;
                }
                _modBusMaster.TargetDeviceId = address;
                // Clears the buffer so the RX shown in the log belongs only to this address.
                TakeReceived();
                // A device counts as found only if the exchange succeeds and register 0x8000 holds
                // 0xAAAA; any other responder on the line is not taken.
                if (_modBusMaster.ReadInputRegisters(IdentRegister, 4, out var registers) == ModBusFuncResult.Ok
                    && GetRegister(registers, 0) == IdentMarker)
                {
                    EventsLogger.Info(this, $"Rucelf: на адрес {current} нет ответа, ИБП отвечает на адрес {address} (Id в меню ИБП), опрос переключён; RX: {TakeReceived()}");
                    _lastExchangeState = null;
                    return true;
                }
            }
            // When nothing is found, the original address is restored so the next poll uses it
            // again.
            _modBusMaster.TargetDeviceId = current;
            EventsLogger.Info(this, $"Rucelf: ни один адрес 1..{MaxAddress} не ответил на идентификацию, остаётся адрес {current}");
            return false;
        }

        /// <summary>
        /// Проба Megatec Q1 на 2400 8N1: без переоткрытия порта скорость меняется
        /// <see cref="ClientCom.ChangeBaudRate(int)"/>.
        /// Непечатаемые байты ответа в журнале заменяются на символ '.'
        /// </summary>
        private void ProbeMegatec()
        {
            string received;
            try
            {
                // The baud rate goes back to 9600 in finally, so an exception cannot leave ModBus
                // polling at 2400.
                _client.ChangeBaudRate(MegatecBaudRate);
                TakeReceived();
                _client.Write(Encoding.ASCII.GetBytes("Q1\r"));
                // Polls every 50 ms until a CR byte arrives or about 1000 ms have passed.
                for (int waited = 0; waited < MegatecProbeTimeout && !IsReceived(0x0D); waited += 50)
                {
                    Thread.Sleep(50);
                }
                received = TakeReceived();
            }
            finally
            {
                _client.ChangeBaudRate(ModBusBaudRate);
            }

            var result = $"Rucelf: на ModBus нет ответа, проба Megatec на {MegatecBaudRate}: TX 51 31 0D ('Q1'); RX: {received}";
            if (received != NothingReceived)
            {
                var text = new StringBuilder();
                foreach (var token in received.Split(' '))
                {
                    // Every token is a two-digit hex pair produced by ClientDataReceived, so
                    // parsing cannot fail on well-formed buffer text.
                    var value = Convert.ToByte(token, 16);
                    text.Append(value >= 0x20 && value < 0x7F ? (char)value : '.');
                }
                result += $" ('{text}')";
                // ответ Megatec Q1 начинается с символа '(' (28)
                if (received.StartsWith("28"))
                {
                    result += " — ответ похож на Megatec Q1, проверить тип ИБП Ippon на этом порту";
                }
            }
            EventsLogger.Info(this, result);
        }

        private void StartWorking()
        {
            PanelThreadHelper.StartThread(Work, "RucelfUpsClient");
        }

        private void Work()
        {
            var client = _client;
            var hash = _hash;
            // Exits when Dispose or a reconnect replaces the hash, or when the port closes.
            while (hash == _hash && client.IsConnected)
            {
                try
                {
                    // Обновляем данные только после полного успешного обмена по обоим кадрам
                    if (ReadData())
                    {
                        // Data is updated only inside ReadData after both requests succeed; a
                        // failure leaves the old values until the third miss in a row.
                        _missedResponses = 0;
                    }
                    else if (++_missedResponses >= MaxMissedResponses)
                    {
                        SetUpsAbsent();
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{C3F1900B-3DDD-421F-B857-0552E7D5FC37}");
                }
                // The same 1000 ms constant also sets the poll period.
                Thread.Sleep(MegatecProbeTimeout);
            }
        }

        /// <summary>Читает дискретные входы (02) и регистры (04) охватом адресов 0x0000-0x005F</summary>
        private bool ReadData()
        {
            // Discards stray bytes so that inputsReceived holds only the reply to request 02.
            TakeReceived();
            var result = _modBusMaster.ReadInputStatus(0x0000, InputsCount, out var inputs);
            var inputsReceived = TakeReceived();
            if (result != ModBusFuncResult.Ok || inputs == null || inputs.Length < InputsCount)
            {
                LogExchange($"02: {result}, {_client.DescribeLines()}", inputsReceived, null, null);
                // The address scan and Megatec probe run only when the port was completely silent;
                // a malformed reply skips them.
                if (inputsReceived == NothingReceived)
                {
                    ProbeSilence();
                }
                return false;
            }
            result = _modBusMaster.ReadInputRegisters(0x0000, RegistersCount, out var registers);
            var registersReceived = TakeReceived();
            // Registers arrive as raw big-endian bytes, two per register, so 78 registers need at
            // least 156 bytes.
            if (result != ModBusFuncResult.Ok || registers == null || registers.Length < RegistersCount * 2)
            {
                LogExchange($"02: Ok, 04: {result}, {_client.DescribeLines()}", inputsReceived, registersReceived, null);
                return false;
            }

            // Питание есть, если входа "Нарушение питания от сети" (82) нет
            Data.AC = !inputs[MainInputFailInput];
            // Заряд АКБ передается в десятых долях процента, в данных доля 0-1
            Data.Percentage = Math.Min(GetRegister(registers, BatteryCapacityRegister) / 1000.0, 1);
            // Регистрами ИБП передаются десятые доли (сетевое напряжение, частота)
            Data.InputVoltage = GetRegister(registers, MainInputVoltageRegister) * 0.1;
            // Example: register 18 = 500 gives 50.0 Hz.
            Data.InputFrequency = GetRegister(registers, MainInputFrequencyRegister) * 0.1;
            Data.UpsPresent = true;

            var flags = $"вх.{MainInputFailInput} Abnormal input={Bit(inputs, MainInputFailInput)} вх.83 Abnormal bypass={Bit(inputs, 83)} " +
                $"вх.52 Battery disconnected={Bit(inputs, 52)} вх.59 Battery voltage low={Bit(inputs, 59)} вх.70 End of discharge={Bit(inputs, 70)}, " +
                $"рег.55={GetRegister(registers, BatteryCapacityRegister)} рег.70={GetRegister(registers, 70)} рег.71={GetRegister(registers, 71)} рег.72={GetRegister(registers, 72)} -> " +
                $"AC={Data.AC} заряд={Math.Round(Data.Percentage * 100, 1)}%";
            var measurements = $"U={Data.InputVoltage:0.0} F={Data.InputFrequency:0.0} " +
                $"АКБ {GetRegister(registers, 49) * 0.1:0.0} В {(short)GetRegister(registers, 51) * 0.1:0.0} А, осталось {GetRegister(registers, 54)} мин";
            LogExchange($"02: Ok, 04: Ok, {flags}", inputsReceived, registersReceived, measurements);
            return true;
        }

        /// <summary>
        /// Caller ensures index &lt; InputsCount; ReadData has already checked the length.
        /// </summary>
        private static int Bit(bool[] inputs, int index) => inputs[index] ? 1 : 0;

        /// <summary>
        /// Не чаще раза в минуту, при смене результата обмена - сразу, с кадрами ModBus и
        /// принятыми байтами
        /// </summary>
        private void LogExchange(string state, string inputsReceived, string registersReceived, string measurements)
        {
            var now = DateTime.Now;
            // A change of state is logged at once; a repeated state is logged at most once a
            // minute. The state text includes the flags, so a flag change also counts as a change.
            if (state == _lastExchangeState && now - _lastExchangeLog < ExchangeLogInterval)
            {
                return;
            }
            _lastExchangeState = state;
            _lastExchangeLog = now;

            var result = new StringBuilder("Rucelf: " + state);
            if (measurements != null)
            {
                result.Append(", ").Append(measurements);
            }
            result.Append($"; TX 02: {FormatRequest(ModBusFuncs.ReadInputStatus, InputsCount)}; RX 02: {inputsReceived}");
            if (registersReceived != null)
            {
                result.Append($"; TX 04: {FormatRequest(ModBusFuncs.ReadInputRegisters, RegistersCount)}; RX 04: {registersReceived}");
            }
            EventsLogger.Info(this, result.ToString());
        }

        private string FormatRequest(ModBusFuncs function, ushort count)
        {
            // Rebuilds the request for the log only; start address 0 matches ReadData. Example:
            // count 96 gives "01 02 00 00 00 60 +CRC".
            return $"{_modBusMaster.TargetDeviceId:X2} {(byte)function:X2} 00 00 {count >> 8:X2} {count & 0xFF:X2} +CRC";
        }

        private void SetUpsAbsent()
        {
            // Mains is reported as present, so a lost link alone never looks like a power failure.
            Data.UpsPresent = false;
            // Без ответа ИБП питание считается от сети
            Data.AC = true;
        }

        /// <summary>
        /// Big-endian: bytes 0x01, 0xF4 give 500.
        /// </summary>
        private static ushort GetRegister(byte[] registers, int index) => (ushort)((registers[index * 2] << 8) | registers[index * 2 + 1]);

        public string Name => "Rucelf";

        public void Dispose()
        {
            // Clearing the hash first makes the polling thread stop at its next check.
            _hash = null;
            _client.Close();
            _client.DataReceived2 -= ClientDataReceived;
            _client.Connected -= ClientConnected;
            _client.Disconnected -= ClientDisconnected;
            _modBusMaster.Dispose();
        }

        public bool IsConnected => _client.IsConnected;

        public string Id => "RucelfUpsClient";
    }
}
