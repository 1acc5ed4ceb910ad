/*
 * Models the hydrogen generator board over a byte stream: OnData feeds a FrameProcessor, whose
 * lines reach PacketReaded, where they are decoded from code page 1251 and split on tabs and
 * spaces. A sixteen-field working line updates the measured properties, stage, board error and
 * warning flags under _sync. A line of another output mode makes the board receive "start", "set
 * disp_mode 2" and "exit", and any other line is kept for the log. A one-second timer turns a lack
 * of working lines into a link error and sends "exit" while the board stays silent. The link error
 * overrides the board error in Error, and changes of Error go to the panel log.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Passive.HydrogenGeneratorUltra
{
    /// <summary>
    /// Модель прибора "Генератор водорода Ультра": разбор строк данных платы,
    /// коды стадии, ошибок и предупреждений.
    /// </summary>
    [DeviceAlias(Alias = "HydrogenGeneratorUltra")]
    class HydrogenGeneratorUltra : NotifyPropertyChanged, IDisposable
    {
        /// <summary>Название прибора для журнала ошибок панели.</summary>
        private const string DeviceName = "Генератор водорода Ультра";

        /// <summary>Число полей в рабочей строке данных.</summary>
        private const int LineColumns = 16;

        /// <summary>
        /// Zero-based field indexes in a working line; ParseLine reads fields 0 to 9 by literal
        /// index.
        /// </summary>
        private const int StageColumn = 10;
        private const int ErrorColumn = 11;
        private const int WarningsColumn = 12;
        private const int TankColumn = 13;
        private const int SeparatorColumn = 14;
        private const int Pressure2Column = 15;
        /// <summary>
        /// Both tab and space separate fields, and RemoveEmptyEntries makes a run of them count as
        /// one, so "1.2A  3.4" gives two fields.
        /// </summary>
        private static readonly char[] FieldSeparators = { '\t', ' ' };

        /// <summary>Интервал повторных запросов смены режима платы.</summary>
        private const int RequestRepeatInterval = 10000;

        /// <summary>Прибор считается отключённым, если рабочие строки не приходят столько мс.</summary>
        private const int NoDataTimeout = 10000;

        /// <summary>
        /// Period and first delay of the timer that runs CheckNoData, so the timeouts below are
        /// noticed up to about a second late.
        /// </summary>
        private const int NoDataCheckInterval = 1000;

        /// <summary>Если строк нет столько мс, плате шлётся "exit".</summary>
        private const int SilenceExitInterval = 5000;

        /// <summary>Наибольший известный код стадии; остальные показываются как "Не определен".</summary>
        private const int MaxStage = 6;

        /// <summary>
        /// Stage shown when the code is outside 0...6 or cannot be read, and after a link error.
        /// </summary>
        private const int StageUnknown = 7;

        /// <summary>Коды ошибок: 0 - без ошибки, остальные 1...9.</summary>
        private const int ErrorNone = 0;
        private const int MaxErrorCode = 9;
        /// <summary>
        /// Board error code outside 1...9, including an unreadable E field.
        /// </summary>
        private const int ErrorUnknown = 10;

        /// <summary>Нет связи: строки не приходят.</summary>
        private const int ErrorNoConnection = 11;

        /// <summary>Данные от прибора приходят, но не разбираются.</summary>
        private const int ErrorUnknownProtocol = 12;

        /// <summary>Длина неизвестной строки, попадающей в журнал.</summary>
        private const int LoggedLineLength = 200;

        /// <summary>Биты кода предупреждений.</summary>
        private const int WarnRefill = 0x01;
        /// <summary>
        /// Bit 0x04 has no flag here, so it shows only in WarningMask.
        /// </summary>
        private const int WarnHumid = 0x02;
        private const int WarnDirtyWater = 0x08;
        private const int WarnAutoRefillEmpty = 0x10;
        private const int WarnAutoRefillFail = 0x20;

        /// <summary>
        /// Values of the integer flags; each *On property and each warning int property is 0 or 1.
        /// </summary>
        private const int FlagOff = 0;
        private const int FlagOn = 1;

        /// <summary>Значение влажности, которым плата обозначает отсутствие измерения.</summary>
        private const double NoHumidity = 999;

        /// <summary>Строки стадии и ошибки (ST/ER) другого режима вывода.</summary>
        private static readonly Regex StatusLineRegex = new Regex(@"^(ST|ER)\d+\s", RegexOptions.Compiled);

        /// <summary>Число в начале поля.</summary>
        private static readonly Regex NumberRegex = new Regex(@"^-?\d+(?:\.\d+)?", RegexOptions.Compiled);

        /// <summary>Плата присылает строки в кодировке Windows-1251.</summary>
        private static readonly Encoding LineEncoding;

        /// <summary>
        /// Sends raw bytes to the board; it is called from the timer callback and from the work
        /// item queued in SendCommands, not only from the data path.
        /// </summary>
        readonly Action<byte[]> _write;
        /// <summary>
        /// Checked before the silence "exit", so that command is not written while disconnected.
        /// </summary>
        readonly Func<bool> _isConnected;
        readonly Timer _noDataTimer;
        /// <summary>
        /// Null until AttachParams; until then FindParam returns null and logging falls back to
        /// DeviceName and "Error".
        /// </summary>
        FlatParams<byte> _flatParams;
        readonly FrameProcessor _frameProcessor = new FrameProcessor();
        /// <summary>
        /// Guards the state that both ParseLine on the data path and SetLinkError on the timer
        /// thread change.
        /// </summary>
        readonly object _sync = new object();

        /// <summary>Время последней рабочей строки - по нему определяется потеря связи.</summary>
        int _lastLineTime;

        /// <summary>Время последних данных платы любого вида - по нему потеря связи отличается
        /// от неизвестного протокола.</summary>
        int _lastDataTime;
        /// <summary>
        /// Stays true after the first non-empty chunk; before that, a timeout always counts as no
        /// connection, even though _lastDataTime is still 0.
        /// </summary>
        volatile bool _dataReceived;

        /// <summary>Последняя неизвестная строка - для диагностики в журнале.</summary>
        volatile string _lastUnknownLine;

        /// <summary>Время последней отправки команд, признак и время запроса смены режима.</summary>
        int _exitTime;
        /// <summary>
        /// Cleared by OnConnected, so the first other-mode line after a connect sends the mode
        /// request at once.
        /// </summary>
        bool _requestSended;
        int _requestTime;

        /// <summary>Идёт отправка команд плате.</summary>
        volatile bool _switching;

        /// <summary>
        /// Starts at StageUnknown, so the stage reads as undetermined until the first working line.
        /// </summary>
        int _stage = StageUnknown;

        /// <summary>
        /// The *On ints mirror ErrorActive and the warning flags as 0 or 1.
        /// </summary>
        int _errorOn;

        int _refillOn;

        int _humidFilterOn;

        int _dirtyWaterOn;

        int _autoRefillEmptyOn;

        int _autoRefillFailOn;

        /// <summary>Итоговая ошибка: код и активность.</summary>
        int _error;
        bool _errorActive;

        /// <summary>Код ошибки, полученный от платы (0 - нет ошибки).</summary>
        int _boardError;

        /// <summary>Ошибка связи (0 - связь есть).</summary>
        int _linkError;

        /// <summary>
        /// Warning code as received and never negative; it is 0 after a link error or an unreadable
        /// W field.
        /// </summary>
        int _warningMask;
        int _refill;
        bool _refillActive;

        int _humidFilter;
        bool _humidFilterActive;

        int _dirtyWater;
        bool _dirtyWaterActive;

        int _autoRefillEmpty;
        bool _autoRefillEmptyActive;

        int _autoRefillFail;
        bool _autoRefillFailActive;

        /// <summary>
        /// Measured values start as NaN, meaning no value, until a working line sets them; a link
        /// error leaves the last values in place.
        /// </summary>
        double _moduleCurrent = double.NaN;

        double _moduleVoltage = double.NaN;

        double _valveVoltage = double.NaN;

        double _mainVoltage = double.NaN;

        double _pressure1 = double.NaN;

        double _pressure2 = double.NaN;

        /// <summary>Суммарное время работы в минутах.</summary>
        double _workTime = double.NaN;

        double _moduleTemp = double.NaN;

        double _hydrogenTemp = double.NaN;

        double _hydrogenHumidity = double.NaN;

        double _waterResistance = double.NaN;

        double _tankLevel = double.NaN;

        double _separatorState = double.NaN;

        static HydrogenGeneratorUltra()
        {
            // On .NET Core, code page 1251 is available only after this provider is registered;
            // without it GetEncoding(1251) throws and the type cannot be used.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            LineEncoding = Encoding.GetEncoding(1251);
        }

        public HydrogenGeneratorUltra(Action<byte[]> write, Func<bool> isConnected)
        {
            _write = write;
            _isConnected = isConnected;
            _frameProcessor.PacketBuilded = PacketReaded;
            // Starting both clocks now gives the board 10 s before the first link error and 5 s
            // before the first "exit".
            _lastLineTime = Environment.TickCount;
            _exitTime = _lastLineTime;
            // The timer starts here and runs until Dispose; its callback runs on a pool thread and
            // may run concurrently with OnData.
            _noDataTimer = new Timer(CheckNoData, null, NoDataCheckInterval, NoDataCheckInterval);
        }

        /// <summary>
        /// Must be called for LogErrorChange to find the device name, parameter name and enum names
        /// of Error.
        /// </summary>
        public void AttachParams(IInstrument instrument)
        {
            _flatParams = new FlatParams<byte>(this, instrument);
        }

        public void OnData(ArraySegment<byte> data)
        {
            // Only non-empty chunks count as data, so CheckNoData can tell silence apart from
            // traffic that does not parse.
            if (data.Count > 0)
            {
                _lastDataTime = Environment.TickCount;
                _dataReceived = true;
            }
            // Each complete line reaches PacketReaded synchronously within this call.
            _frameProcessor.Read(data);
        }

        public void OnConnected()
        {
            // Allows an immediate mode request on the new connection and drops any partial line
            // left from before.
            _requestSended = false;
            _frameProcessor.Reset();
        }

        public void OnDisconnected()
        {
            // Without this, a partial line from the lost connection would be joined to the first
            // bytes of the next one.
            _frameProcessor.Reset();
        }

        /// <summary>Проверка потери связи: нет рабочих строк - нет связи или неизвестный протокол
        /// (данные приходят, но не разбираются). При молчании платы ей шлётся "exit".</summary>
        void CheckNoData(object state)
        {
            try
            {
                var now = Environment.TickCount;
                // In the default unchecked context, int subtraction keeps this right when
                // TickCount wraps, for gaps under about 24.8 days.
                var idle = now - _lastLineTime;
                if (idle > NoDataTimeout)
                {
                    // Example: the last working line came at 0 ms, bytes still arrived at 9000 ms,
                    // and the check runs at 11000 ms; idle is 11000 > 10000 and 11000 - 9000 =
                    // 2000 ≤ 10000, so the code is 12. Had nothing arrived since 0 ms, 11000 >
                    // 10000 would give 11.
                    var unknownProtocol = _dataReceived && now - _lastDataTime <= NoDataTimeout;
                    SetLinkError(unknownProtocol ? ErrorUnknownProtocol : ErrorNoConnection);
                }
                // Sends "exit" only after 5 s without working lines, at most once per 5 s, not
                // while SendCommands runs and only when connected; with checks every second this
                // comes about every 6 s.
                if (idle > SilenceExitInterval && now - _exitTime > SilenceExitInterval
                    && !_switching && _isConnected())
                {
                    _exitTime = now;
                    if (!_silenceLogged)
                    {
                        EventsLogger.Info(this,
                            "Генератор водорода Ультра: строк нет, плате шлётся exit");
                    }
                    // ParseLine clears the flag, so each silent period gives one info message.
                    _silenceLogged = true;
                    _write(Encoding.ASCII.GetBytes("exit\n"));
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged here because an unhandled one on a timer thread would end
                // the process.
                EventsLogger.Error(this, e, "{3A7D5E21-9C4B-4F18-B6E2-1D8F0A3C5B97}");
            }
        }

        /// <summary>Журнал молчания платы - одним сообщением на серию таймаутов.</summary>
        bool _silenceLogged;

        /// <summary>Установка ошибки связи с записью в журнал; при неизвестном протоколе
        /// в журнал попадает последняя неразобранная строка.</summary>
        void SetLinkError(int linkError)
        {
            lock (_sync)
            {
                // The timer calls this every second during a timeout; returning on an unchanged
                // code keeps the log to one entry per change.
                if (_linkError == linkError)
                {
                    return;
                }
                if (linkError == ErrorUnknownProtocol)
                {
                    var line = _lastUnknownLine;
                    EventsLogger.Warning(this,
                        "Генератор водорода Ультра: неизвестный протокол, данные приходят, но не разбираются: "
                        + (line ?? "(строк нет)"));
                }
                else
                {
                    EventsLogger.Warning(this, "Генератор водорода Ультра: нет связи");
                }
                _linkError = linkError;
                // A link error clears the board error, the stage and every warning flag, so stale
                // board state is not shown while no working lines arrive.
                _boardError = ErrorNone;
                Stage = StageUnknown;
                SetWarnings(0);
                // Runs last so that Error is recomputed from the new link error.
                UpdateError();
            }
        }

        /// <summary>
        /// Error is the link error if there is one, else the board error: link 11 with board 3
        /// gives 11, and both 0 gives 0. ErrorOn and ErrorActive follow it, and only a changed code
        /// is logged.
        /// </summary>
        void UpdateError()
        {
            var previous = Error;
            Error = _linkError != ErrorNone ? _linkError : _boardError;
            ErrorActive = Error != ErrorNone;
            ErrorOn = ErrorActive ? FlagOn : FlagOff;
            if (Error != previous)
            {
                LogErrorChange(Error);
            }
        }

        /// <summary>Запись изменения ошибки в журнал событий панели.</summary>
        void LogErrorChange(int error)
        {
            // The names are looked up now, on the calling thread, and captured for the queued
            // item.
            var paramInfo = FindParam(nameof(Error))?.Info;
            var deviceName = !String.IsNullOrEmpty(paramInfo?.Device?.Name) ? paramInfo.Device.Name : DeviceName;
            var paramName = !String.IsNullOrEmpty(paramInfo?.Name) ? paramInfo.Name : nameof(Error);
            var names = paramInfo as EnumInfo;
            // With enum names, the code indexes the name list, so code 12 with 13 names gives
            // names[12]; otherwise the number itself, such as "12", is written.
            var message = names?.Names != null && error >= 0 && error < names.Names.Count
                ? names.Names[error] : error.ToString(CultureInfo.InvariantCulture);
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // Code 0 (error cleared) goes to the log as info, any other code as an error.
                    if (error == ErrorNone)
                    {
                        Rennodex.Panel.Common.PanelLog.InfoMessage("{0}: {1} — {2}", deviceName, paramName, message);
                    }
                    else
                    {
                        Rennodex.Panel.Common.PanelLog.ErrorMessage("{0}: {1} — {2}", null, deviceName, paramName, message);
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{8E2C4A17-5D3F-4B96-A0E1-7C9B2D6F4A58}");
                }
            });
        }

        /// <summary>Параметр прибора по идентификатору.</summary>
        ParamPropertyWrapper<byte> FindParam(string paramId)
        {
            // Linear search by ParamId; returns null before AttachParams or when no parameter has
            // that id.
            if (_flatParams == null)
            {
                return null;
            }
            foreach (var param in _flatParams)
            {
                if (param.Id != null && param.Id.ParamId == paramId)
                {
                    return param;
                }
            }
            return null;
        }

        public void Dispose()
        {
            // Stops the timer, so it produces no further link errors or silence "exit" commands.
            _noDataTimer.Dispose();
        }

        /// <summary>Строка платы: рабочая строка разбирается, на строку другого режима плате
        /// шлётся запрос смены режима, прочие строки запоминаются для диагностики.</summary>
        void PacketReaded(ArraySegment<byte> data)
        {
            try
            {
                // Carriage returns are removed, so both "\n" and "\r\n" line ends work; a line
                // that is then blank is ignored.
                var line = LineEncoding.GetString(data.Array, data.Offset, data.Count)
                    .Replace("\r", "").Trim();
                if (line.Length == 0)
                {
                    return;
                }
                var fields = line.Split(FieldSeparators, StringSplitOptions.RemoveEmptyEntries);
                // A working line returns early and does not replace _lastUnknownLine.
                if (IsUltraLine(fields))
                {
                    ParseLine(fields);
                    return;
                }
                // Kept to at most 200 characters for the unknown-protocol warning in SetLinkError.
                _lastUnknownLine = Shorten(line);
                if (IsOtherModeLine(line, fields))
                {
                    RequestUltraMode(line);
                }
            }
            catch (Exception e)
            {
                // A failure in decoding or parsing one line is logged and that line is dropped;
                // the next line is processed as usual.
                EventsLogger.Error(this, e, "{C5B19E73-2A6D-4E08-9F3C-6B1A8D4E7C20}");
            }
        }

        /// <summary>Рабочая строка - шестнадцать полей с кодами стадии, ошибки и предупреждений.</summary>
        static bool IsUltraLine(string[] fields)
        {
            // The count is checked first, so the fixed indexes cannot go out of range; for
            // example, a field 0 of "2.35A" with "S2", "E0" and "W0" at fields 10...12 passes.
            return fields.Length == LineColumns
                && fields[0].EndsWith("A", StringComparison.Ordinal)
                && fields[StageColumn].StartsWith("S", StringComparison.Ordinal)
                && fields[ErrorColumn].StartsWith("E", StringComparison.Ordinal)
                && fields[WarningsColumn].StartsWith("W", StringComparison.Ordinal);
        }

        /// <summary>Строка другого режима вывода: строка ST/ER или строка, начинающаяся с числа
        /// с окончанием "A".</summary>
        static bool IsOtherModeLine(string line, string[] fields)
        {
            // The regex needs whitespace after the digits, so on the trimmed line "ST3 1" matches
            // but a bare "ST3" does not.
            if (StatusLineRegex.IsMatch(line))
            {
                return true;
            }
            // Otherwise, a line of two or more fields whose first field starts with a number and
            // ends with "A", such as "1.2A 5", counts as another mode; a working line never
            // reaches this point.
            return fields.Length > 1
                && fields[0].EndsWith("A", StringComparison.Ordinal)
                && NumberRegex.IsMatch(fields[0]);
        }

        /// <summary>Запрос перевода платы в режим disp_mode 2 - не чаще раза в 10 с.</summary>
        void RequestUltraMode(string line)
        {
            // After the first request, later ones wait until more than 10000 ms have passed; for
            // example, lines at 0, 4000 and 10500 ms send at 0 and 10500 ms.
            if (_requestSended && Environment.TickCount - _requestTime <= RequestRepeatInterval)
            {
                return;
            }
            // Set before sending, so lines that arrive while the commands are under way do not
            // repeat the request.
            _requestSended = true;
            _requestTime = Environment.TickCount;
            EventsLogger.Info(this,
                "Генератор водорода Ультра: строка другого режима, перевод в disp_mode 2: {0}",
                Shorten(line));
            SendCommands("start", "set disp_mode 2", "exit");
        }

        /// <summary>Укорочение длинных строк для журнала панели.</summary>
        static string Shorten(string line)
        {
            // Keeps the first 200 characters, so a 250-character line is cut to 200.
            return line.Length <= LoggedLineLength ? line : line.Substring(0, LoggedLineLength);
        }

        /// <summary>Отправка команд плате отдельным потоком с паузой между командами.</summary>
        void SendCommands(params string[] commands)
        {
            // Set before queueing, so CheckNoData cannot send "exit" between these commands.
            _switching = true;
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    for (var i = 0; i < commands.Length; i++)
                    {
                        if (i > 0)
                        {
                            // A 500 ms pause between commands means three commands take about one
                            // second.
                            Thread.Sleep(500);
                        }
                        _write(Encoding.ASCII.GetBytes(commands[i] + "\n"));
                    }
                    EventsLogger.Info(this,
                        "Генератор водорода Ультра: отправлено {0}",
                        String.Join(", ", commands));
                }
                catch (Exception e)
                {
                    // A write failure skips the remaining commands, but the finally block still
                    // clears _switching.
                    EventsLogger.Error(this, e, "{4F8A2B63-7E1C-4D95-B3A0-9C5E1F7D2B84}");
                }
                finally
                {
                    // Restarting the exit clock makes the next silence "exit" wait a further 5 s
                    // after the commands.
                    _exitTime = Environment.TickCount;
                    _switching = false;
                }
            });
        }

        /// <summary>Разбор рабочей строки в значения параметров.</summary>
        void ParseLine(string[] fields)
        {
            // The codes and the two values that need conversion are parsed before the lock is
            // taken; the rest are parsed inside it.
            var stage = ParseCode(fields[StageColumn]);
            var error = ParseCode(fields[ErrorColumn]);
            var warnings = ParseCode(fields[WarningsColumn]);
            var humidity = ParseNumber(fields[8]);
            var workTime = ParseNumber(fields[5]);
            lock (_sync)
            {
                _lastLineTime = Environment.TickCount;
                // A working line ends the silent period and re-arms the one-time silence message.
                _silenceLogged = false;
                if (_linkError != ErrorNone)
                {
                    EventsLogger.Info(this, "Генератор водорода Ультра: строки разбираются, связь восстановлена");
                }
                // Cleared directly rather than through SetLinkError; UpdateError below then lets
                // the board error show again.
                _linkError = ErrorNone;
                ModuleCurrent = ParseNumber(fields[0]);
                ModuleVoltage = ParseNumber(fields[1]);
                ValveVoltage = ParseNumber(fields[2]);
                MainVoltage = ParseNumber(fields[3]);
                Pressure1 = ParseNumber(fields[4]);
                // The board sends milliseconds, so 90000 becomes 1.5 minutes; an unreadable field
                // stays NaN.
                WorkTime = double.IsNaN(workTime) ? double.NaN : TimeSpan.FromMilliseconds(workTime).TotalMinutes;
                ModuleTemp = ParseNumber(fields[6]);
                HydrogenTemp = ParseNumber(fields[7]);
                // The board's no-measurement value 999 becomes NaN, and so does anything within
                // 0.1 of it, such as 998.95, while 45.2 is kept; NaN input stays NaN because the
                // comparison fails.
                HydrogenHumidity = Math.Abs(humidity - NoHumidity) < 0.1 ? double.NaN : humidity;
                WaterResistance = ParseNumber(fields[9]);
                TankLevel = ParseNumber(fields[TankColumn]);
                SeparatorState = ParseNumber(fields[SeparatorColumn]);
                Pressure2 = ParseNumber(fields[Pressure2Column]);
                // Stage 0...6 is kept; -1 from an unreadable S field, or 9, becomes 7.
                Stage = stage >= 0 && stage <= MaxStage ? stage : StageUnknown;
                // E0 gives 0 and E1...E9 keep their code; anything else, such as E15, E-2 or an
                // unreadable field, gives 10.
                _boardError = error == ErrorNone ? ErrorNone
                    : error >= 1 && error <= MaxErrorCode ? error : ErrorUnknown;
                // An unreadable W field (-1) clears every flag instead of setting every bit.
                SetWarnings(warnings >= 0 ? warnings : 0);
                UpdateError();
            }
        }

        /// <summary>
        /// Splits the mask into five flags, each set as an int, a bool and an *On int; for example,
        /// mask 0x09 sets Refill and DirtyWater and clears the other three.
        /// </summary>
        void SetWarnings(int mask)
        {
            WarningMask = mask;
            Refill = (mask & WarnRefill) != 0 ? FlagOn : FlagOff;
            HumidFilter = (mask & WarnHumid) != 0 ? FlagOn : FlagOff;
            DirtyWater = (mask & WarnDirtyWater) != 0 ? FlagOn : FlagOff;
            AutoRefillEmpty = (mask & WarnAutoRefillEmpty) != 0 ? FlagOn : FlagOff;
            AutoRefillFail = (mask & WarnAutoRefillFail) != 0 ? FlagOn : FlagOff;
            RefillActive = Refill == FlagOn;
            HumidFilterActive = HumidFilter == FlagOn;
            DirtyWaterActive = DirtyWater == FlagOn;
            AutoRefillEmptyActive = AutoRefillEmpty == FlagOn;
            AutoRefillFailActive = AutoRefillFail == FlagOn;
            RefillOn = Refill;
            HumidFilterOn = HumidFilter;
            DirtyWaterOn = DirtyWater;
            AutoRefillEmptyOn = AutoRefillEmpty;
            AutoRefillFailOn = AutoRefillFail;
        }

        /// <summary>Число в начале поля данных; текст после числа отбрасывается.
        /// Нераспознанные данные - NaN (прочерк в интерфейсе).</summary>
        static double ParseNumber(string field)
        {
            // Takes only the leading number: "12.5A" gives 12.5, "-3" gives -3, "1e3" gives 1, and
            // "abc" gives NaN.
            var match = NumberRegex.Match(field.Trim());
            if (!match.Success
                || !double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                return double.NaN;
            }
            return value;
        }

        /// <summary>Код из поля вида буква-префикс и число; нераспознанный код - -1.</summary>
        static int ParseCode(string field)
        {
            // Drops the one-character prefix without checking which letter it is: "S3" gives 3,
            // "E-2" gives -2, and "S" or "Sx" gives -1.
            var text = field.Trim();
            if (text.Length <= 1
                || !int.TryParse(text.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
            {
                return -1;
            }
            return code;
        }

        #region Параметры

        /// <summary>
        /// Stage code 0...6 from the board, or 7 when unknown.
        /// </summary>
        public const string StagePropertyName = nameof(Stage);

        [MeasuredParameter(Alias = nameof(Stage))]
        public int Stage
        {
            get { return _stage; }
            set { SetProperty(ref _stage, value, StagePropertyName); }
        }

        /// <summary>
        /// 1 while Error is non-zero, else 0; only UpdateError sets it.
        /// </summary>
        public const string ErrorOnPropertyName = nameof(ErrorOn);

        [MeasuredParameter(Alias = nameof(ErrorOn))]
        public int ErrorOn
        {
            get { return _errorOn; }
            set { SetProperty(ref _errorOn, value, ErrorOnPropertyName); }
        }

        public const string RefillOnPropertyName = nameof(RefillOn);

        [MeasuredParameter(Alias = nameof(RefillOn))]
        public int RefillOn
        {
            get { return _refillOn; }
            set { SetProperty(ref _refillOn, value, RefillOnPropertyName); }
        }

        public const string HumidFilterOnPropertyName = nameof(HumidFilterOn);

        [MeasuredParameter(Alias = nameof(HumidFilterOn))]
        public int HumidFilterOn
        {
            get { return _humidFilterOn; }
            set { SetProperty(ref _humidFilterOn, value, HumidFilterOnPropertyName); }
        }

        public const string DirtyWaterOnPropertyName = nameof(DirtyWaterOn);

        [MeasuredParameter(Alias = nameof(DirtyWaterOn))]
        public int DirtyWaterOn
        {
            get { return _dirtyWaterOn; }
            set { SetProperty(ref _dirtyWaterOn, value, DirtyWaterOnPropertyName); }
        }

        public const string AutoRefillEmptyOnPropertyName = nameof(AutoRefillEmptyOn);

        [MeasuredParameter(Alias = nameof(AutoRefillEmptyOn))]
        public int AutoRefillEmptyOn
        {
            get { return _autoRefillEmptyOn; }
            set { SetProperty(ref _autoRefillEmptyOn, value, AutoRefillEmptyOnPropertyName); }
        }

        public const string AutoRefillFailOnPropertyName = nameof(AutoRefillFailOn);

        [MeasuredParameter(Alias = nameof(AutoRefillFailOn))]
        public int AutoRefillFailOn
        {
            get { return _autoRefillFailOn; }
            set { SetProperty(ref _autoRefillFailOn, value, AutoRefillFailOnPropertyName); }
        }

        /// <summary>
        /// Combined error code: 0 none, 1...9 from the board, 10 unknown board code, 11 no
        /// connection, 12 unknown protocol; only UpdateError sets it.
        /// </summary>
        public const string ErrorPropertyName = nameof(Error);

        [MeasuredParameter(Alias = nameof(Error))]
        public int Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value, ErrorPropertyName); }
        }

        public const string ErrorActivePropertyName = nameof(ErrorActive);

        /// <summary>
        /// Shares the alias of Error and is true whenever Error is non-zero.
        /// </summary>
        [WarningParameter(Alias = nameof(Error))]
        public bool ErrorActive
        {
            get { return _errorActive; }
            set { SetProperty(ref _errorActive, value, ErrorActivePropertyName); }
        }

        /// <summary>
        /// Raw warning code from the W field; SetWarnings derives the five flag properties below
        /// from it.
        /// </summary>
        public const string WarningMaskPropertyName = nameof(WarningMask);

        [MeasuredParameter(Alias = nameof(WarningMask))]
        public int WarningMask
        {
            get { return _warningMask; }
            set { SetProperty(ref _warningMask, value, WarningMaskPropertyName); }
        }

        public const string RefillPropertyName = nameof(Refill);

        [MeasuredParameter(Alias = nameof(Refill))]
        public int Refill
        {
            get { return _refill; }
            set { SetProperty(ref _refill, value, RefillPropertyName); }
        }

        /// <summary>
        /// The five warning *Active properties pass nameof directly, because they have no name
        /// constants like the int properties do.
        /// </summary>
        [WarningParameter(Alias = nameof(Refill))]
        public bool RefillActive
        {
            get { return _refillActive; }
            set { SetProperty(ref _refillActive, value, nameof(RefillActive)); }
        }

        public const string HumidFilterPropertyName = nameof(HumidFilter);

        [MeasuredParameter(Alias = nameof(HumidFilter))]
        public int HumidFilter
        {
            get { return _humidFilter; }
            set { SetProperty(ref _humidFilter, value, HumidFilterPropertyName); }
        }

        [WarningParameter(Alias = nameof(HumidFilter))]
        public bool HumidFilterActive
        {
            get { return _humidFilterActive; }
            set { SetProperty(ref _humidFilterActive, value, nameof(HumidFilterActive)); }
        }

        public const string DirtyWaterPropertyName = nameof(DirtyWater);

        [MeasuredParameter(Alias = nameof(DirtyWater))]
        public int DirtyWater
        {
            get { return _dirtyWater; }
            set { SetProperty(ref _dirtyWater, value, DirtyWaterPropertyName); }
        }

        [WarningParameter(Alias = nameof(DirtyWater))]
        public bool DirtyWaterActive
        {
            get { return _dirtyWaterActive; }
            set { SetProperty(ref _dirtyWaterActive, value, nameof(DirtyWaterActive)); }
        }

        public const string AutoRefillEmptyPropertyName = nameof(AutoRefillEmpty);

        [MeasuredParameter(Alias = nameof(AutoRefillEmpty))]
        public int AutoRefillEmpty
        {
            get { return _autoRefillEmpty; }
            set { SetProperty(ref _autoRefillEmpty, value, AutoRefillEmptyPropertyName); }
        }

        [WarningParameter(Alias = nameof(AutoRefillEmpty))]
        public bool AutoRefillEmptyActive
        {
            get { return _autoRefillEmptyActive; }
            set { SetProperty(ref _autoRefillEmptyActive, value, nameof(AutoRefillEmptyActive)); }
        }

        public const string AutoRefillFailPropertyName = nameof(AutoRefillFail);

        [MeasuredParameter(Alias = nameof(AutoRefillFail))]
        public int AutoRefillFail
        {
            get { return _autoRefillFail; }
            set { SetProperty(ref _autoRefillFail, value, AutoRefillFailPropertyName); }
        }

        [WarningParameter(Alias = nameof(AutoRefillFail))]
        public bool AutoRefillFailActive
        {
            get { return _autoRefillFailActive; }
            set { SetProperty(ref _autoRefillFailActive, value, nameof(AutoRefillFailActive)); }
        }

        public const string ModuleCurrentPropertyName = nameof(ModuleCurrent);

        [MeasuredParameter(Alias = nameof(ModuleCurrent))]
        public double ModuleCurrent
        {
            get { return _moduleCurrent; }
            set { SetProperty(ref _moduleCurrent, value, ModuleCurrentPropertyName); }
        }

        public const string ModuleVoltagePropertyName = nameof(ModuleVoltage);

        [MeasuredParameter(Alias = nameof(ModuleVoltage))]
        public double ModuleVoltage
        {
            get { return _moduleVoltage; }
            set { SetProperty(ref _moduleVoltage, value, ModuleVoltagePropertyName); }
        }

        public const string ValveVoltagePropertyName = nameof(ValveVoltage);

        [MeasuredParameter(Alias = nameof(ValveVoltage))]
        public double ValveVoltage
        {
            get { return _valveVoltage; }
            set { SetProperty(ref _valveVoltage, value, ValveVoltagePropertyName); }
        }

        public const string MainVoltagePropertyName = nameof(MainVoltage);

        [MeasuredParameter(Alias = nameof(MainVoltage))]
        public double MainVoltage
        {
            get { return _mainVoltage; }
            set { SetProperty(ref _mainVoltage, value, MainVoltagePropertyName); }
        }

        public const string Pressure1PropertyName = nameof(Pressure1);

        [MeasuredParameter(Alias = nameof(Pressure1))]
        public double Pressure1
        {
            get { return _pressure1; }
            set { SetProperty(ref _pressure1, value, Pressure1PropertyName); }
        }

        public const string Pressure2PropertyName = nameof(Pressure2);

        [MeasuredParameter(Alias = nameof(Pressure2))]
        public double Pressure2
        {
            get { return _pressure2; }
            set { SetProperty(ref _pressure2, value, Pressure2PropertyName); }
        }

        /// <summary>
        /// Total running time in minutes, converted from the milliseconds in field 5.
        /// </summary>
        public const string WorkTimePropertyName = nameof(WorkTime);

        [MeasuredParameter(Alias = nameof(WorkTime))]
        public double WorkTime
        {
            get { return _workTime; }
            set { SetProperty(ref _workTime, value, WorkTimePropertyName); }
        }

        public const string ModuleTempPropertyName = nameof(ModuleTemp);

        [MeasuredParameter(Alias = nameof(ModuleTemp))]
        public double ModuleTemp
        {
            get { return _moduleTemp; }
            set { SetProperty(ref _moduleTemp, value, ModuleTempPropertyName); }
        }

        public const string HydrogenTempPropertyName = nameof(HydrogenTemp);

        [MeasuredParameter(Alias = nameof(HydrogenTemp))]
        public double HydrogenTemp
        {
            get { return _hydrogenTemp; }
            set { SetProperty(ref _hydrogenTemp, value, HydrogenTempPropertyName); }
        }

        /// <summary>
        /// Humidity from field 8, or NaN when the board reports 999.
        /// </summary>
        public const string HydrogenHumidityPropertyName = nameof(HydrogenHumidity);

        [MeasuredParameter(Alias = nameof(HydrogenHumidity))]
        public double HydrogenHumidity
        {
            get { return _hydrogenHumidity; }
            set { SetProperty(ref _hydrogenHumidity, value, HydrogenHumidityPropertyName); }
        }

        public const string WaterResistancePropertyName = nameof(WaterResistance);

        [MeasuredParameter(Alias = nameof(WaterResistance))]
        public double WaterResistance
        {
            get { return _waterResistance; }
            set { SetProperty(ref _waterResistance, value, WaterResistancePropertyName); }
        }

        public const string TankLevelPropertyName = nameof(TankLevel);

        [MeasuredParameter(Alias = nameof(TankLevel))]
        public double TankLevel
        {
            get { return _tankLevel; }
            set { SetProperty(ref _tankLevel, value, TankLevelPropertyName); }
        }

        /// <summary>
        /// Value of field 14; like the other doubles, it stays NaN until a working line brings a
        /// readable number.
        /// </summary>
        public const string SeparatorStatePropertyName = nameof(SeparatorState);

        [MeasuredParameter(Alias = nameof(SeparatorState))]
        public double SeparatorState
        {
            get { return _separatorState; }
            set { SetProperty(ref _separatorState, value, SeparatorStatePropertyName); }
        }

        #endregion Параметры
    }
}
