/*
 * Builds a CSV description of a Modbus slave's holding and input registers: a leading byte-order
 * mark, one header row, then register rows. The language flag picks English headers with commas or
 * Russian headers with semicolons. Each parameter's field layout comes first from replaying its
 * Serialize method against LayoutWrapper, which records the type and width of each value instead
 * of moving data. If that yields nothing or throws, the parameter's type name is used, and
 * GetFields then covers any leftover registers with a reserved field so the whole mapped range is
 * described. Property reads that throw become empty values instead of stopping the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rennodex.ModBusServer.Helpers;
using Rennodex.ModBusServer.Model;

namespace Rennodex.Panel3.Helpers
{
    // Если модель регистра не задает явный layout, формат берется из Type/Length.
    /// <summary>Экспорт карты Modbus slave в CSV.</summary>
    public static partial class ModBusMapCsvExporter
    {
        /// <summary>
        /// These byte-order strings go into the Byte order column unchanged; the Inverse variants
        /// are chosen when a serializer call or type name asks for inverse order.
        /// </summary>
        private const string Order16 = "AB";
        private const string Order32 = "CDAB";
        private const string Order32Inverse = "ABCD";

        private const string Order64 = "GHEFCDAB";
        private const string Order64Inverse = "ABCDEFGH";

        /// <summary>
        /// A leading U+FEFF lets spreadsheet programs recognise the text's Unicode encoding.
        /// </summary>
        private const char Bom = '\uFEFF';
        private static readonly string NewLine = "\r\n";

        private sealed class RegisterField
        {
            public RegisterField(int address, int length, string dataType, string byteOrder, bool isReserved = false)
            {
                Address = address;
                Length = length;
                DataType = dataType;
                ByteOrder = byteOrder;
                IsReserved = isReserved;
            }

            public int Address { get; }
            public int Length { get; }
            public string DataType { get; }
            public string ByteOrder { get; }
            public bool IsReserved { get; }
        }

        /// <summary>
        /// Passed to a parameter's Serialize in place of a real stream. Each As* override ignores
        /// the getter and setter, appends a field at the current Address, then advances Address by
        /// the field's width in 16-bit registers.
        /// </summary>
        private sealed class LayoutWrapper : StreamWrapper
        {
            public List<RegisterField> Fields { get; } = new List<RegisterField>();

            public LayoutWrapper() : base(new MemoryStream())
            {
            }

            private void Add(string dataType, int length, string byteOrder)
            {
                Fields.Add(new RegisterField(Address, length, dataType, byteOrder));
                Address += length;
            }

            public override void AsInt16(Func<short> getter, Action<short> setter) { Add("INT16", 1, Order16); }
            public override void AsUInt16(Func<ushort> getter, Action<ushort> setter) { Add("UINT16", 1, Order16); }
            public override void AsInt32(Func<int> getter, Action<int> setter) { Add("INT32", 2, Order32); }
            public override void AsUInt32(Func<uint> getter, Action<uint> setter) { Add("UINT32", 2, Order32); }

            public override void AsSingle(Func<float> getter, Action<float> setter, bool inverse = false)
            {
                Add("FLOAT32", 2, inverse ? Order32Inverse : Order32);
            }

            public override void AsDouble(Func<double> getter, Action<double> setter, bool inverse = false)
            {
                Add("FLOAT64", 4, inverse ? Order64Inverse : Order64);
            }

            public override void AsInt64(Func<long> getter, Action<long> setter, bool inverse = false)
            {
                Add("INT64", 4, inverse ? Order64Inverse : Order64);
            }

            public override void AsString(Func<string> getter, Action<string> setter, int length)
            {
                // Two string units per register, rounded up: length 5 takes (5+1)/2 = 3 registers.
                Add("STRING", (length + 1) / 2, Order16);
            }
        }

        /// <summary>
        /// en picks language and separator together, so the Russian table uses semicolons. Holding
        /// registers are written before input registers.
        /// </summary>
        public static string Export(ModBusSlave slave, bool en)
        {
            char separator = en ? ',' : ';';
            StringBuilder text = new StringBuilder();
            text.Append(Bom);

            AppendRow(text, separator,
                en ? "Table" : "Таблица",
                en ? "Address" : "Адрес",
                en ? "Register" : "Регистр",
                en ? "Length" : "Длина",
                en ? "Data type" : "Тип данных",
                en ? "Byte order" : "Порядок байт",
                en ? "Access" : "Доступ",
                en ? "Functions" : "Функции",
                en ? "Plugin" : "Плагин",
                en ? "Name" : "Название",
                en ? "Description" : "Описание",
                en ? "Comment" : "Комментарий");

            AppendRegisters(text, separator, "Holding", slave.Cache.HoldingRegisters, en);
            AppendRegisters(text, separator, "Input", slave.Cache.InputRegisters, en);
            return text.ToString();
        }

        /// <summary>
        /// Returns the Modbus function codes for the row: 04 reads input registers, 03 reads
        /// holding registers, 06 writes one register and 16 writes several. A writable two-register
        /// value therefore gets 03, 16.
        /// </summary>
        private static string Functions(bool input, bool writable, int length)
        {
            if (input) return "04";
            if (!writable) return "03";
            return length == 1 ? "03, 06, 16" : "03, 16";
        }

        private static List<RegisterField> GetFields(ModBusParam param)
        {
            int length = SafeLength(param);
            List<RegisterField> fields = RecordFields(param) ?? FieldsFromType(param, length);

            // Fills the gap between the last recorded field and the mapped end with a reserved
            // field. At address 100 with length 4 and one INT32 recorded, usedEnd is 102, so a
            // 2-register reserved field starts at 102. With no fields the whole range becomes
            // reserved; fields reaching past the end are left as they are.
            int mapEnd = param.Address + length;
            int usedEnd = fields.Count == 0 ? param.Address : fields.Max(field => field.Address + field.Length);
            if (usedEnd < mapEnd)
                fields.Add(new RegisterField(usedEnd, mapEnd - usedEnd, string.Empty, string.Empty, true));

            return fields;
        }

        // Пытаемся взять структуру из логики записи регистра.
        private static List<RegisterField> RecordFields(ModBusParam param)
        {
            try
            {
                LayoutWrapper wrapper = new LayoutWrapper { Address = param.Address };
                param.Serialize(wrapper);
                // An empty layout returns null, as does any exception, so the caller falls back to
                // the type name.
                return wrapper.Fields.Count == 0 ? null : wrapper.Fields;
            }
            catch
            {
                return null;
            }
        }

        private static List<RegisterField> FieldsFromType(ModBusParam param, int length)
        {
            List<RegisterField> fields = new List<RegisterField>();

            // Zero or negative length, including a length read that failed, gives no fields.
            if (length <= 0) return fields;

            string typeName = SafeText(() => param.ParamTypeStr);
            (string DataType, int Length, string ByteOrder)? typeInfo = TypeFromName(typeName);

            // Unknown types, STRING with its zero width, and lengths that are not a multiple of
            // the type width become one field over the whole range. Unknown types keep their raw
            // name; for example, Float over 3 registers gives one FLOAT32 field of length 3.
            if (typeInfo == null || typeInfo.Value.Length == 0 || length % typeInfo.Value.Length != 0)
            {
                fields.Add(new RegisterField(param.Address, length, typeInfo?.DataType ?? typeName, typeInfo?.ByteOrder ?? string.Empty));
                return fields;
            }

            // Otherwise the range is split into equal fields: Float over 6 registers at A gives
            // FLOAT32 at A, A+2 and A+4.
            for (int address = param.Address; address < param.Address + length; address += typeInfo.Value.Length)
                fields.Add(new RegisterField(address, typeInfo.Value.Length, typeInfo.Value.DataType, typeInfo.Value.ByteOrder));

            return fields;
        }

        /// <summary>
        /// Matches exact, case-sensitive names; width 0 marks String as variable-length.
        /// </summary>
        private static (string DataType, int Length, string ByteOrder)? TypeFromName(string typeName)
        {
            switch (typeName)
            {
                case "Short": return ("INT16", 1, Order16);
                case "UShort": return ("UINT16", 1, Order16);
                case "Int": return ("INT32", 2, Order32);
                case "UInt": return ("UINT32", 2, Order32);
                case "Float": return ("FLOAT32", 2, Order32);
                case "FloatInverse": return ("FLOAT32", 2, Order32Inverse);
                case "Double": return ("FLOAT64", 4, Order64);
                case "DoubleInverse": return ("FLOAT64", 4, Order64Inverse);
                case "String": return ("STRING", 0, Order16);
                default: return null;
            }
        }

        private static void AppendRow(StringBuilder text, char separator, params string[] values)
        {
            text.Append(string.Join(separator.ToString(), values.Select(value => Quote(value, separator)))).Append(NewLine);
        }

        /// <summary>
        /// Quotes a value only when it contains the separator, a double quote or a line break, and
        /// doubles any inner quotes. With ';' as separator, a"b;c becomes "a""b;c". Null prints as
        /// empty.
        /// </summary>
        private static string Quote(string value, char separator)
        {
            if (value == null) value = string.Empty;
            bool needQuote = value.IndexOf(separator) >= 0 || value.IndexOf('"') >= 0 || value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0;
            return needQuote ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        private static string SafeText(Func<string> getter)
        {
            return SafeCall(getter) ?? string.Empty;
        }

        private static T SafeCall<T>(Func<T> getter) where T : class
        {
            try
            {
                return getter();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A length getter that throws counts as 0.
        /// </summary>
        private static int SafeLength(ModBusParam param)
        {
            try
            {
                return param.Length;
            }
            catch
            {
                return 0;
            }
        }
    }
}
