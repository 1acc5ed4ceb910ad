using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет устройство Moxa.
    /// </summary>
    public class Moxa
    {
        /// <summary>
        /// Получает или задает MAC-адрес устройства.
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Получает или задает IP-адрес устройства.
        /// </summary>
        public IPAddress Ip { get; set; }

        /// <summary>
        /// Получает или задает маску подсети устройства.
        /// </summary>
        public IPAddress Mask { get; set; }

        /// <summary>
        /// Получает или задает имя устройства.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Получает или задает тип устройства Moxa.
        /// </summary>
        public MoxaType Type { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса Moxa с заданным потоком.
        /// </summary>
        /// <param name="stream">Поток данных, содержащий информацию о устройстве.</param>
        public Moxa(Stream stream)
        {
            // A null stream leaves every property at its default, including a null Ip.
            if (stream == null) return;
            Deserialize(stream);
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса Moxa.
        /// </summary>
        public Moxa()
        {
            Ip = IPAddress.Loopback;
        }

        /// <summary>
        /// Десериализует поток данных и инициализирует свойства объекта Moxa.
        /// </summary>
        /// <param name="stream">Поток данных, содержащий информацию о устройстве.</param>
        private void Deserialize(Stream stream)
        {
            try
            {
                stream.Position = 0;
                stream.Seek(TypeOffset, SeekOrigin.Begin);
                var buffer = new byte[1];
                stream.Read(buffer, 0, buffer.Length);
                Type = (MoxaType)buffer[0];

                stream.Seek(MacOffset, SeekOrigin.Begin);
                buffer = new byte[6];
                stream.Read(buffer, 0, buffer.Length);

                // Formats the MAC as lowercase hex pairs, for example "00:90:e8:01:02:03"; the
                // duplicate check compares this exact text.
                MacAddress = string.Join(":", buffer.Select(b => b.ToString("x2")));

                buffer = new byte[4];
                stream.Read(buffer, 0, buffer.Length);
                Ip = new IPAddress(buffer);

                // The read continues straight after the IP bytes, so the mask comes from offsets
                // 24 to 27.
                stream.Read(buffer, 0, buffer.Length);
                Mask = new IPAddress(buffer);

                stream.Seek(56, SeekOrigin.Begin);
                buffer = new byte[stream.Length - 56];
                stream.Read(buffer, 0, buffer.Length);

                // The name runs from offset 56 to the first zero byte, or to the end of the reply.
                buffer = buffer.TakeWhile(b => b != '\0').ToArray();
                Name = Encoding.ASCII.GetString(buffer);
            }
            catch (Exception)
            {
                // A short or malformed reply keeps the fields read so far and sets an empty name.
                Name = "";
            }
        }

        private const int TypeOffset = 12;
        private const int MacOffset = 14;
    }
}
