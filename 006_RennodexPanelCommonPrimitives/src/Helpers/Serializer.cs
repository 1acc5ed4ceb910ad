/*
 * Converts objects to and from XML and JSON, using streams, byte arrays, files and strings. XML
 * goes through a serializer obtained from XmlSerializerCache for the static type T plus any
 * extraTypes. JSON goes through System.Text.Json with DefaultOptions unless options are passed.
 * The byte-array and file helpers wrap a MemoryStream or FileStream and delegate to the stream
 * methods. Helpers for characters that XML cannot hold either swap NUL for a substitute character
 * and back, or strip invalid characters. The XML readers turn CheckCharacters off so such text can
 * still be read back.
 */
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Serialization;

using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Primitives.Helpers 
{
    public static partial class Serializer
    {
        /// <summary>
        /// EscapeXmlNulls and UnescapeXmlNulls swap NUL and this character. Text that already
        /// contains this character comes back as NUL after unescaping, so the round trip is
        /// lossless only when the input has none of it.
        /// </summary>
        private const Char XmlNullReplacement = (Char)0xE000;

        /// <summary>
        /// Writes the XML of source to stream and then flushes it. The serializer is requested for
        /// the static type T, so the types of derived instances have to be reachable through
        /// extraTypes.
        /// </summary>
        public static void SerializeToStream<T>(this T source, Stream? stream, Type[]? extraTypes = null)
        {
            if (stream == null) stream = new MemoryStream();
            var ser = XmlSerializerCache.GetSerializer(typeof(T), extraTypes);
            ser.Serialize(stream, source);
            stream.Flush();
        }

        /// <summary>
        /// Writes the JSON of source through a Utf8JsonWriter and returns the same stream,
        /// positioned after the written data.
        /// </summary>
        public static Stream JsonSerializeToStream<T>(this T source, Stream? stream, Type[]? extraTypes = null)
        {
            if(stream == null) stream = new MemoryStream();
            Utf8JsonWriter jsonWriter = new Utf8JsonWriter(stream);
            JsonSerializer.Serialize(jsonWriter, source, DefaultOptions);
            return stream;
        }

        public static byte[] SerializeToByteArray<T>(this T source)
        {
            using (var ms = new MemoryStream())
            {
                source.SerializeToStream(ms, null);
                // The buffer is sized from the whole stream length after serialization, and the
                // stream is then rewound so that every written byte is copied.
                var buffer = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        public static byte[] JsonSerializeToByteArray<T>(this T source)
        {
            using (var ms = new MemoryStream())
            {
                source.JsonSerializeToStream(ms, null);
                var buffer = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        public static void SerializeToFile<T>(this T source, String fileaName, Type[]? extraTypes = null)
        {
            // FileMode.Create replaces an existing file, and FileShare.Read lets other readers
            // open it while it is being written.
            using (var fs = new FileStream(fileaName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.SetLength(0);
                source.SerializeToStream(fs, extraTypes);
            }
        }

        public static void JsonSerializeToFile<T>(this T source, String fileaName)
        {
            using (var fs = new FileStream(fileaName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.SetLength(0);
                source.JsonSerializeToStream(fs, null);
            }
        }

        /// <summary>
        /// Returns the XML as a string. StringWriter reports UTF-16, so any XML declaration written
        /// names that encoding rather than the one later used to store the text.
        /// </summary>
        public static string SerializeToStrig<T>(this T source, Type[]? extraTypes = null)
        {
            using var sw = new StringWriter();
            var ser = XmlSerializerCache.GetSerializer(typeof(T), extraTypes);
            ser.Serialize(sw, source);
            return sw.ToString();
        }

        public static String EscapeXmlNulls(String text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            return text.Replace('\0', XmlNullReplacement);
        }

        public static String UnescapeXmlNulls(String text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            return text.Replace(XmlNullReplacement, '\0');
        }

        /// <summary>
        /// Returns the same instance when every character is valid in XML. Otherwise it builds a
        /// copy without the invalid ones. For example, "a\0b" becomes "ab", while a valid surrogate
        /// pair keeps both halves.
        /// </summary>
        public static String CleanXmlText(String text)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            var valid = true;
            // The first pass only checks validity and stops at the first bad character, so valid
            // text costs no allocation.
            for (int i = 0; i < text.Length && valid; i++)
                valid = IsXmlText(text, i);
            if (valid)
                return text;

            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
                if (IsXmlText(text, i))
                    sb.Append(text[i]);

            return sb.ToString();
        }

        /// <summary>
        /// A surrogate counts as valid only together with its partner: a high surrogate followed by
        /// a low one, or a low surrogate preceded by a high one. XmlConvert.IsXmlSurrogatePair
        /// takes the low char first. A lone surrogate returns false.
        /// </summary>
        static bool IsXmlText(String text, int index)
        {
            var c = text[index];
            if (XmlConvert.IsXmlChar(c)) return true;
            if (Char.IsHighSurrogate(c) && index + 1 < text.Length && Char.IsLowSurrogate(text[index + 1]))
                return XmlConvert.IsXmlSurrogatePair(text[index + 1], c);
            if (Char.IsLowSurrogate(c) && index > 0 && Char.IsHighSurrogate(text[index - 1]))
                return XmlConvert.IsXmlSurrogatePair(c, text[index - 1]);
            return false;
        }

        /// <summary>
        /// Property names match without regard to case when reading, null properties are omitted
        /// when writing, and NaN and Infinity are allowed as JSON string literals.
        /// </summary>
        public static readonly JsonSerializerOptions DefaultOptions = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, IgnoreNullValues = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        public static string JsonSerializeToString<T>(this T source, JsonSerializerOptions? options = null)
        {
            options = options ?? DefaultOptions;
            return JsonSerializer.Serialize(source, options);
        }

        public static T? DeserializeFromStream<T>(Stream stream, Type[]? extraTypes = null)
        {
            var ser = XmlSerializerCache.GetSerializer(typeof(T), extraTypes);
            // With CheckCharacters off, characters that XML forbids, such as character references
            // produced from text that was not cleaned, do not abort deserialization.
            using (XmlReader xr = XmlReader.Create(stream, new XmlReaderSettings { CheckCharacters = false }))
            {
                return (T?)ser.Deserialize(xr);
            }
        }

        public static T? JsonDeserializeFromStream<T>(this Stream stream, Type[]? extraTypes = null)
        {
            // Reads the whole stream from position 0, whatever its current position, so the stream
            // must support Length and seeking.
            var bytes = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(bytes, 0, bytes.Length);
            var memory = new Memory<byte>(bytes);
            var jsonReader = new Utf8JsonReader(memory.Span);
            return JsonSerializer.Deserialize<T?>(ref jsonReader, DefaultOptions);
        }

        public static T? DeserializeFromFile<T>(String fileName, Type[]? extraTypes = null)
        {
            // FileShare.ReadWrite allows reading a file that another stream still has open for
            // writing.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return DeserializeFromStream<T>(fs, extraTypes);
            }
        }

        public static T? JsonDeserializeFromFile<T>(String fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return JsonDeserializeFromStream<T>(fs);
            }
        }

        public static T? DeserializeFromString<T>(this String source, Type[]? extraTypes = null)
        {
            // Null or empty input gives default: null for reference types and the zero value for
            // value types.
            if (String.IsNullOrEmpty(source)) return default;
            using (var sw = new StringReader(source))
            using (XmlReader xr = XmlReader.Create(sw, new XmlReaderSettings { CheckCharacters = false }))
            {
                var ser = XmlSerializerCache.GetSerializer(typeof(T), extraTypes);
                return (T?)ser.Deserialize(xr);
            }
        }
        public static T? DeserializeFromBase64String<T>(String source, Type[]? extraTypes = null)
        {
            if (String.IsNullOrEmpty(source)) return default;
            // Invalid base64 makes Convert.FromBase64String throw a FormatException before any XML
            // is read.
            using (var ms = new MemoryStream(Convert.FromBase64String(source)))
            {
                return DeserializeFromStream<T>(ms, extraTypes);
            }
        }
        public static T? JsonDeserializeFromString<T>(this String source, JsonSerializerOptions? options = null)
        {
            options = options ?? DefaultOptions;
            if (!String.IsNullOrEmpty(source))
                return JsonSerializer.Deserialize<T?>(source, options);
            else
                return default;
        }

        public static T? DeserializeFromByteArray<T>(Byte[] source)
        {
            using (var ms = new MemoryStream(source))
            {
                return DeserializeFromStream<T>(ms);
            }
        }

        public static T? JsonDeserializeFromByteArray<T>(this Byte[] source)
        {
            using (var ms = new MemoryStream(source))
            {
                // Any failure, such as malformed JSON, returns default instead of throwing.
                // DeserializeFromByteArray lets its exceptions propagate.
                try
                {
                    return JsonDeserializeFromStream<T>(ms);
                }
                catch(Exception e)
                {
                    return default;
                }
            }
        }
    }
}
