/*
 * Turns byte frames into Command objects and turns commands back into bytes. Each command is a
 * header (letter-class device id, decimal device number, letter-class param id, an optional
 * one-byte param kind, a decimal value count and a one-byte value type) followed by that many
 * values: text values end with a tab, and binary values have a fixed width. ReadCommands drives
 * ReadCommand lazily over one SmartEnumerator. ReadBytes, ReadString, ReadValue and SkipValues all
 * advance it in place, so each helper starts where the previous one stopped. A bad value skips
 * only its command's remaining values, while a header error drops commands until the stream lines
 * up again; errors are summed into instance counters and logged under a rate limit.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Rennodex.Panel.CommonPM3.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.CommonPM3
{
    /// <summary>
    /// Carries the failed command's value type and the number of values still unread, so
    /// ReadCommands can skip just those values with SkipValues instead of treating the whole frame
    /// as broken.
    /// </summary>
    internal class CommandValueException : CommandSerializationException
    {
        /// <summary>
        /// The index is zero-based but shown one-based: for count 5 failing at index 1 the message
        /// says value 2 of 5, and Remaining is 5 - 1 - 1 = 3, excluding the failed value that
        /// ReadValue has already consumed.
        /// </summary>
        public CommandValueException(Command command, int index, int count, Exception error) : base(
            $"{command.Device.Id}{command.Device.Number} {command.Param.Id}: значение {index + 1} из {count}: {error.GetType().Name}: {error.Message}")
        {
            Type = command.Data.Type;
            Remaining = count - index - 1;
        }

        public DataType Type { get; private set; }

        public int Remaining { get; private set; }
    }

    public class CommandSerializer
    {
        /// <summary>
        /// Scratch buffer that every ReadBytes call rewrites from offset 0, so a returned segment
        /// is valid only until the next read on this instance.
        /// </summary>
        private readonly MemoryStream _readBuffer = new MemoryStream(65536);
        /// <summary>
        /// Only its underlying array is used, by WriteString, so its 65536-byte capacity bounds the
        /// encoded size of one written string.
        /// </summary>
        private readonly MemoryStream _writeBuffer = new MemoryStream(65536);

        private static bool IsDigit(byte value) => 48 <= value && value <= 57;

        private static bool IsUpper(byte value) => 65 <= value && value <= 90;

        private static bool IsLower(byte value) => 97 <= value && value <= 122;

        private static bool IsDot(byte value) => value == 46;

        private static bool IsBracket(byte value) => value == 91 || value == 93;

        private static bool IsUnderline(byte value) => value == 95;

        /// <summary>
        /// The id character class: ASCII letters plus '.', '[', ']' and '_'; any other byte, digits
        /// included, ends a device or param id.
        /// </summary>
        private static bool IsLetter(byte value) => IsUpper(value) || IsLower(value) || IsDot(value) || IsBracket(value) || IsUnderline(value);

        /// <summary>
        /// A tab ends every text value, both when reading and when writing.
        /// </summary>
        private static bool IsDelimiter(byte value) => value == 09; // '\t'

        /// <summary>
        /// Copies up to count bytes starting at Current, advancing past each one, so the enumerator
        /// ends on the byte after the copied span; at the end of data fewer bytes come back. For
        /// example, count 4 over "ABCDE" returns ABCD and leaves Current on E.
        /// </summary>
        private ArraySegment<byte> ReadBytes(IEnumerator<byte> bytes, int count)
        {
            _readBuffer.Position = 0;
            do
            {
                // Checked before writing, so count 0 copies nothing and leaves the enumerator
                // where it was.
                if (count-- <= 0)
                {
                    break;
                }

                _readBuffer.WriteByte(bytes.Current);
            } while (bytes.MoveNext());

            return new ArraySegment<byte>(_readBuffer.GetBuffer(), 0, (int)_readBuffer.Position);
        }

        /// <summary>
        /// Copies bytes while predicate holds and stops on the first failing byte without consuming
        /// it; if Current already fails, the segment is empty.
        /// </summary>
        private ArraySegment<byte> ReadBytes(IEnumerator<byte> bytes, Func<byte, bool> predicate)
        {
            _readBuffer.Position = 0;
            do
            {
                if (!predicate(bytes.Current))
                {
                    break;
                }

                _readBuffer.WriteByte(bytes.Current);
            } while (bytes.MoveNext());

            return new ArraySegment<byte>(_readBuffer.GetBuffer(), 0, (int)_readBuffer.Position);
        }

        private string ReadString(IEnumerator<byte> bytes, Func<byte, bool> predicate)
        {
            var buffer = ReadBytes(bytes, predicate);
            return buffer.Array == null ? null : Encoding.GetString(buffer.Array, buffer.Offset, buffer.Count);
        }

        /// <summary>
        /// Reads one value starting at Current: text types also consume their closing tab, Float
        /// and Integer take exactly 4 bytes, and Raw takes 1.
        /// </summary>
        private object ReadValue(SmartEnumerator<byte> bytes, DataType type)
        {
            // A value missing at the very end of the frame fails here instead of reading the
            // default byte that SmartEnumerator yields past the end.
            if (!bytes.CanRead)
            {
                throw new CommandSerializationException("Unexpected end of frame");
            }
            switch (type)
            {
                case DataType.FloatAsString:
                    {
                        var s = ReadString(bytes, b => !IsDelimiter(b));
                        ReadBytes(bytes, 1); // skip delimiter
                        // A tab that comes straight away gives empty text, which reads as NaN
                        // rather than as a parse error.
                        return string.IsNullOrEmpty(s) ? double.NaN : ParseFloat(s);
                    }
                case DataType.Float:
                    {
                        var buffer = ReadBytes(bytes, 4);
                        if (buffer.Count != 4)
                        {
                            throw new CommandSerializationException("Value is empty");
                        }
                        // The first four bytes of the shared buffer are reversed before
                        // conversion, so on a little-endian host the frame carries the float most
                        // significant byte first; the result is widened to double.
                        return Convert.ToDouble(BitConverter.ToSingle(buffer.Array.Take(4).Reverse().ToArray(), 0));
                    }
                case DataType.IntegerAsString:
                    {
                        var s = ReadString(bytes, b => !IsDelimiter(b));
                        ReadBytes(bytes, 1); // skip delimiter
                        // Empty text reads as 0.
                        return string.IsNullOrEmpty(s) ? 0 : int.Parse(s, Format);
                    }
                case DataType.Integer:
                    {
                        var buffer = ReadBytes(bytes, 4);
                        if (buffer.Count != 4)
                        {
                            throw new CommandSerializationException("Value is empty");
                        }
                        // Unlike Float, these four bytes are used in platform order without
                        // reversing.
                        return BitConverter.ToInt32(buffer.Array, 0);
                    }
                case DataType.String:
                    {
                        // NUL bytes inside a string become spaces.
                        var s = ReadString(bytes, b => !IsDelimiter(b)).Replace('\0', ' ');
                        ReadBytes(bytes, 1); // skip delimiter
                        return s;
                    }
                case DataType.Raw:
                    {
                        var buffer = ReadBytes(bytes, 1);
                        if (buffer.Count != 1)
                        {
                            throw new CommandSerializationException("Value is empty");
                        }
                        return buffer.Array[0];
                    }
            }
            // Reached only for a type outside the cases above.
            return null;
        }

        /// <summary>
        /// Разбор числа с плавающей точкой. В отличие от простого Double.Parse,
        /// распознаёт специальные значения (NaN, Infinity) в любой форме записи
        /// вместо выброса исключения FormatException.
        /// </summary>
        private static double ParseFloat(string text)
        {
            // Matching ignores case and surrounding spaces, so " -Infinity " gives
            // NegativeInfinity; anything else goes to double.Parse with the invariant culture,
            // where '.' is the decimal point.
            switch (text.Trim().ToLowerInvariant())
            {
                case "nan":
                case "+nan":
                case "-nan":
                    return double.NaN;
                case "inf":
                case "+inf":
                case "infinity":
                case "+infinity":
                    return double.PositiveInfinity;
                case "-inf":
                case "-infinity":
                    return double.NegativeInfinity;
                default:
                    return double.Parse(text, Format);
            }
        }

        /// <summary>
        /// Parses one command from Current onward and returns null when only non-letter bytes
        /// remain. For example, "AB12Temp=2f1.5\t2\t" gives device AB 12, param Temp with Config,
        /// and the values 1.5 and 2.0.
        /// </summary>
        private Command ReadCommand(SmartEnumerator<byte> bytes)
        {
            var command = new Command();
            // Separators and any other non-letter bytes before a command are discarded.
            ReadBytes(bytes, b => !IsLetter(b));
            if (!bytes.CanRead)
            {
                return null;
            }

            // After the skip, Current is a letter, so this read consumes at least one byte; that
            // keeps the retry loop in ReadCommands moving forward.
            var s = ReadString(bytes, IsLetter);
            if (s.Length > 0)
            {
                command.Device.Id = s;
            }
            else
            {
                throw new CommandSerializationException("Device name is empty");
            }

            // The device id and number are split at the first digit, so an id that contains digits
            // would be read differently.
            s = ReadString(bytes, IsDigit);
            if (s.Length > 0)
            {
                command.Device.Number = int.Parse(s, Format);
            }
            else
            {
                throw new CommandSerializationException($"Device number is empty (DeviceId = {command.Device.Id})");
            }

            s = ReadString(bytes, IsLetter);
            if (s.Length > 0)
            {
                command.Param.Id = s;
            }
            else
            {
                throw new CommandSerializationException($"Parameter name is empty (DeviceId = {command.Device.Id}; DeviceNumber = {command.Device.Number})");
            }

            // Byte 0 and the seven punctuation marks of ParamType count as kind bytes. With no
            // kind byte the type stays Sample, Param's default value 0, so "Temp3" is Sample and
            // "Temp=3" is Config; two kind bytes in a row throw.
            var buffer = ReadBytes(bytes, b => Enum.IsDefined(typeof(ParamType), (ParamType)b));
            if (buffer.Count == 1)
            {
                command.Param.Type = (ParamType)buffer.Array[0];
            }
            else if (buffer.Count > 1)
            {
                throw new CommandSerializationException($"Parameter type is not 0 or 1 byte long");
            }

            s = ReadString(bytes, IsDigit);
            int count;
            if (s.Length > 0)
            {
                count = int.Parse(s, Format);
            }
            else
            {
                throw new CommandSerializationException($"Values count is empty");
            }
            // Капасити берём не из числа из кадра, а ограниченным: на битом кадре могут
            // записать миллиарды значений, и пытаться выделить под них память — вечность и
            // переполнение памяти. List всё равно дорастёт до реального числа значений.
            command.Data.Items = new List<object>(Math.Min(count, MaxInitialValuesCapacity));

            int index = 0;
            // The counter lets the predicate accept only the first byte, so at most one type byte
            // is consumed even when the first value byte is also a DataType letter.
            buffer = ReadBytes(bytes, b =>
            {
                index++;
                return Enum.IsDefined(typeof(DataType), (DataType)b) && index == 1;
            });
            if (buffer.Count == 1)
            {
                command.Data.Type = (DataType)buffer.Array[0];

                // Each failure is wrapped with its index so the caller knows how many values are
                // left; values already read are lost along with the command.
                for (var i = 0; i < count; i++)
                {
                    try
                    {
                        command.Data.Items.Add(ReadValue(bytes, command.Data.Type));
                    }
                    catch (Exception error)
                    {
                        throw new CommandValueException(command, i, count, error);
                    }
                }
            }
            else
            {
                throw new CommandSerializationException($"Values type is not 1 byte long");
            }

            // The enumerator now sits on the byte after the last value.
            return command;
        }

        /// <summary>
        /// Читает команды из последовательности байтов. При ошибке не прерывает разбор:
        /// пишет в журнал ошибок и восстанавливается, пропуская кадр, до его конца
        /// (последующие байты всегда перепроверяются на начало команды).
        /// Принятые после такой ошибки команды помечаются AfterRecovery.
        /// </summary>
        /// <param name="bytes">Последовательность байтов кадра.</param>
        /// <returns>Перечисление команд.</returns>
        public IEnumerable<Command> ReadCommands(IEnumerable<byte> bytes)
        {
            var enumerator = new SmartEnumerator<byte>(bytes.GetEnumerator());
            // Moves onto the first byte; an empty sequence yields nothing and leaves the counters
            // untouched.
            if (!enumerator.MoveNext())
            {
                yield break;
            }

            // Created on the first error, so a clean frame allocates nothing and writes no log.
            FrameErrors errors = null;
            var recovering = false;
            // Once set, this stays true for the rest of the frame, and every command accepted
            // after it is flagged.
            var afterRecovery = false;
            while (enumerator.CanRead)
            {
                // Index of the byte where this attempt starts, which can be a separator before the
                // command; for the first error it becomes the logged offset.
                int commandOffset = enumerator.Position;
                Command command;
                try
                {
                    command = ReadCommand(enumerator);
                    if (command == null)
                    {
                        break;
                    }
                }
                catch (CommandValueException error)
                {
                    // Ошибка в одном значении данных: команда не имеет смысла, пропускаем
                    // её значения — до конца байтов команды или до конца кадра — и идём дальше,
                    // не считая это поломкой целого кадра
                    if (!recovering)
                    {
                        (errors ?? (errors = new FrameErrors())).Add(commandOffset, error);
                    }
                    // Errors hit while recovering are not counted; either way, the failed
                    // command's remaining values are skipped so their bytes are not parsed as
                    // commands.
                    SkipValues(enumerator, error.Type, error.Remaining);
                    continue;
                }
                catch (Exception error)
                {
                    // Ошибка в теле команды: команды от начала кадра теперь не получить,
                    // пропускаем кадр до его конца
                    if (!recovering)
                    {
                        (errors ?? (errors = new FrameErrors())).Add(commandOffset, error);
                        recovering = true;
                        afterRecovery = true;
                    }
                    // Parsing resumes wherever ReadCommand stopped, inside the broken command's
                    // bytes. Each attempt consumes at least one letter, so the loop still reaches
                    // the end.
                    continue;
                }

                if (recovering)
                {
                    // Пропускаем байты, пока не встретится заведомо новая команда
                    if (enumerator.CanRead && !IsLetter(enumerator.Current))
                    {
                        continue;
                    }
                    recovering = false;
                }

                if (afterRecovery)
                {
                    command.AfterRecovery = true;
                    // errors is non-null here because afterRecovery is only set after errors has
                    // been created.
                    errors.AddRecovered(command);
                    RecoveredCommands++;
                }

                yield return command;
            }

            // Runs only if the caller enumerates to the end; stopping early leaves the counters
            // and the log untouched.
            if (errors != null)
            {
                // Adds only the errors recorded outside recovery, not every failed attempt.
                ParseErrors += errors.Count;
                FramesWithErrors++;

                LogFrameErrors(bytes, errors);
            }
        }

        /// <summary>
        /// Пропускает значения прерванной командной последовательности, оставляя перечислитель
        /// за её концом — до первого разделителя, — чтобы не принять байты данных за начало
        /// новой команды (из байтов данных нельзя получить командные последовательности).
        /// </summary>
        private static void SkipValues(SmartEnumerator<byte> bytes, DataType type, int remaining)
        {
            // Stops early at the end of data. For example, Integer with 3 remaining skips 12
            // bytes, while each text value is skipped up to and including its tab.
            for (var i = 0; i < remaining && bytes.CanRead; i++)
            {
                switch (type)
                {
                    case DataType.Float:
                    case DataType.Integer:
                        SkipBytes(bytes, 4);
                        continue;
                    case DataType.Raw:
                        SkipBytes(bytes, 1);
                        continue;
                    default:
                        // значение-строка: пропускаем до разделителя включительно
                        while (bytes.CanRead && !IsDelimiter(bytes.Current))
                        {
                            bytes.MoveNext();
                        }
                        if (bytes.CanRead)
                        {
                            bytes.MoveNext();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Moves fewer than count bytes if the data ends first.
        /// </summary>
        private static void SkipBytes(SmartEnumerator<byte> bytes, int count)
        {
            for (var i = 0; i < count && bytes.CanRead; i++)
            {
                bytes.MoveNext();
            }
        }

        /// <summary>
        /// Предел исходной ёмкости списка значений. Запись count в заголовке не верифицируется,
        /// а на битом кадре числа могут быть сколь угодно большими (миллиарды, переполнение
        /// в отрицательное) — исходную ёмкость ограничиваем, List дорастёт до реального размера.
        /// </summary>
        private const int MaxInitialValuesCapacity = 64;

        /// <summary>Всего ошибок разбора за всё время.</summary>
        public long ParseErrors { get; private set; }

        /// <summary>Кадров, в которых были поломки, за всё время.</summary>
        public long FramesWithErrors { get; private set; }

        /// <summary>Команд, восстановленных после поломок, за всё время.</summary>
        public long RecoveredCommands { get; private set; }

        /// <summary>Байтов тела кадра, выводимых в запись журнала.</summary>
        private const int MaxLoggedBytes = 512;

        /// <summary>Сколько ошибок записывается в журнал вне зависимости от частоты
        /// (зазор — чтобы не проглядеть начало поломки). Потом — не чаще, чем LogInterval.</summary>
        private const int FreeLogRecords = 10;
        /// <summary>
        /// The minimum gap between logged frames once the free records are used up.
        /// </summary>
        private static readonly TimeSpan LogInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The number of records logged so far; it is never reset.
        /// </summary>
        private int _logRecords;
        /// <summary>
        /// Starts at DateTime's default value, so the first check after the free records passes at
        /// once.
        /// </summary>
        private DateTime _nextLog;
        /// <summary>
        /// Frames whose log was skipped since the last record written; SuppressedText reports and
        /// clears it.
        /// </summary>
        private int _suppressed;

        /// <summary>Ошибки разбора одного кадра.</summary>
        private sealed class FrameErrors
        {
            /// <summary>
            /// Only the first five recovered commands are kept as text, while RecoveredCount counts
            /// all of them.
            /// </summary>
            private const int MaxListedCommands = 5;

            public int Count;
            public int FirstOffset;
            public Exception First;

            public int RecoveredCount;
            public readonly List<string> Recovered = new List<string>();

            /// <summary>
            /// Only the first error's offset and exception are kept; later ones only raise Count.
            /// </summary>
            public void Add(int offset, Exception error)
            {
                if (Count++ == 0)
                {
                    FirstOffset = offset;
                    First = error;
                }
            }

            public void AddRecovered(Command command)
            {
                if (RecoveredCount++ < MaxListedCommands)
                {
                    Recovered.Add(command.ToString());
                }
            }
        }

        /// <summary>
        /// Takes up to 513 bytes from a fresh enumeration of the source; the 513th only shows that
        /// the frame is longer than 512 bytes, which adds an ellipsis. The frame is logged both as
        /// UTF-8 text and as hex pairs.
        /// </summary>
        private void LogFrameErrors(IEnumerable<byte> bytes, FrameErrors errors)
        {
            if (!AllowLog())
            {
                return;
            }
            try
            {
                var frame = bytes.Take(MaxLoggedBytes + 1).ToArray();
                var limit = Math.Min(frame.Length, MaxLoggedBytes);
                var ellipsis = frame.Length > limit ? " …" : "";
                var text = Encoding.GetString(frame, 0, limit);
                var hex = string.Join(" ", frame.Take(limit).Select(b => b.ToString("X2")));
                var recovered = errors.RecoveredCount == 0 ? ""
                    : $"; после поиска принято команд: {errors.RecoveredCount} ({string.Join("; ", errors.Recovered)}{(errors.RecoveredCount > errors.Recovered.Count ? "; …" : "")})";
                // Logged at Info level; SuppressedText appends the skipped count and resets it.
                EventsLogger.Info(this, $"Сломался протокол: ошибок в кадре {errors.Count}, первая на смещении {errors.FirstOffset}: {errors.First.GetType().Name}: {errors.First.Message}{recovered}{SuppressedText()}; кадр [{text}{ellipsis}], [{hex}{ellipsis}]");
            }
            catch (Exception error)
            {
                // A failure while formatting is logged as an error instead of escaping into the
                // caller's enumeration.
                EventsLogger.Error(this, error, "{4F39226F-48D7-418A-A3D9-6458E9FD75F5}");
            }
        }

        /// <summary>Пропускает часть однотипных записей журнала, оставляя первые FreeLogRecords
        /// и дальше — не чаще, чем LogInterval (со строгой ошибкой не хотим проглядеть начало
        /// поломки). Пропущенное выводит следующая записанная ошибка.</summary>
        private bool AllowLog()
        {
            var now = DateTime.UtcNow;
            // Trace: records 1 to 10 pass on the count. The 11th passes because _nextLog still
            // holds its default. From the 11th on, each allowed record pushes _nextLog one minute
            // ahead, and frames before then only increase _suppressed.
            if (_logRecords < FreeLogRecords || now >= _nextLog)
            {
                _logRecords++;
                if (_logRecords > FreeLogRecords)
                {
                    _nextLog = now + LogInterval;
                }
                return true;
            }
            _suppressed++;
            return false;
        }

        private string SuppressedText()
        {
            if (_suppressed == 0)
            {
                return "";
            }
            var text = $"; пропущено похожих записей: {_suppressed}";
            _suppressed = 0;
            return text;
        }

        private void WriteString(string value, Stream stream)
        {
            // Массив буфера MemoryStream берётся напрямую, без копирования
            var buffer = _writeBuffer.GetBuffer();
            var length = Encoding.GetBytes(value, 0, value.Length, buffer, 0);
            stream.Write(buffer, 0, length);
        }

        /// <summary>
        /// Mirrors ReadValue. Text values end with a tab and have no escaping, so a value
        /// containing a tab would be split there when read back.
        /// </summary>
        private void WriteValue(object value, DataType type, Stream stream)
        {
            switch (type)
            {
                case DataType.FloatAsString:
                    {
                        // The value is converted to Single before formatting, so 1.23456789 is
                        // written as "1.2345679".
                        WriteString(Convert.ToSingle(value).ToString(Format), stream);
                        stream.WriteByte(0x09); // '\t'
                        break;
                    }
                case DataType.Float:
                    {
                        // Bytes are reversed as in ReadValue, so the frame carries the float in
                        // the opposite byte order to the platform.
                        var buffer = BitConverter.GetBytes(Convert.ToSingle(value));
                        Array.Reverse(buffer);
                        stream.Write(buffer, 0, buffer.Length);
                        break;
                    }
                case DataType.IntegerAsString:
                    {
                        WriteString(Convert.ToInt32(value).ToString(Format), stream);
                        stream.WriteByte(0x09); // '\t'
                        break;
                    }
                case DataType.Integer:
                    {
                        // Platform byte order, matching how ReadValue reads Integer.
                        var buffer = BitConverter.GetBytes(Convert.ToInt32(value));
                        stream.Write(buffer, 0, buffer.Length);
                        break;
                    }
                case DataType.String:
                    {
                        // Convert.ToString writes null as an empty string.
                        WriteString(Convert.ToString(value, Format), stream);
                        stream.WriteByte(0x09); // '\t'
                        break;
                    }
                case DataType.Raw:
                    {
                        // Convert.ToByte throws for numbers outside 0 to 255.
                        var buffer = Convert.ToByte(value);
                        stream.WriteByte(buffer);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the header, then the values; for example, device AB 12 with param Temp, Config
        /// and FloatAsString values 1.5 and 2 gives "AB12Temp=2f1.5\t2\t". The ids must consist of
        /// letter-class bytes only, with no digits in the device id, for ReadCommand to split them
        /// back the same way.
        /// </summary>
        public void WriteCommand(Command command, Stream stream)
        {
            WriteString(command.Device.Id.ToString(Format), stream);
            WriteString(command.Device.Number.ToString(Format), stream);
            WriteString(command.Param.Id.ToString(Format), stream);
            if (command.Param.Type != ParamType.Sample)
            {
                // Sample writes no kind byte; the reader treats a missing kind byte as Sample.
                stream.WriteByte((byte)command.Param.Type);
            }
            WriteString(command.Data.Items.Count.ToString(Format), stream);
            stream.WriteByte((byte)command.Data.Type);
            // Enumerates a copy of the list, so the loop works on a snapshot.
            foreach (var item in command.Data.Items.ToArray())
            {
                WriteValue(item, command.Data.Type, stream);
            }
        }

        /// <summary>
        /// Shared by reading, writing and log text, so bytes are decoded the same way they were
        /// encoded.
        /// </summary>
        private static readonly Encoding Encoding = Encoding.UTF8;
        private static readonly IFormatProvider Format = CultureInfo.InvariantCulture;
    }
}
