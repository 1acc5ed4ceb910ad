/*
 * Writes an output channel's settings to a device through its web interface as a single HTTP GET
 * with query parameters. It also requests a channel's settings page for reading them back.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет методы для записи и чтения настроек каналов через веб-интерфейс устройства.
    /// </summary>
    public static class ChannelSerializationHelper
    {
        public static void Serialize(this OutputChannel channel, IPAddress ip)
        {
            // RAWMode is always sent as 0. The enable and scale flags are encoded as 1 or 0, and
            // ChannelRange is sent as its integer value.
            HttpPoster.Post($"http://{ip}/set_541.htm?AO_ChEnable={(channel.IsEnabled ? 1 : 0)}&AO_RANGE_C={(int)channel.ChannelRange}&RAWMode={0}&AO_VALUE_TEST={channel.Value}&AO_VALUE_P=" +
                            $"{channel.PowerOnValue}&AO_VALUE_S={channel.SafeValue}&CHANNEL_NO={channel.Number}&ScaleMode={(channel.IsScaleEnabled ? 1 : 0)}&ALIAS_CHANNEL=AO&Submit=Submit");
        }

        public static void Deserialize(this OutputChannel channel, IPAddress ip)
        {
            var answer = HttpPoster.Post($"http://{ip}/05_41.htm?CHANNEL_NO={channel.Number}");

            var matchEnabled = new Regex("<INPUT type=\"checkbox\" name=\"AO_ChEnable\"id=\"AO_ChEnable\" value=\"(1)\"");
            var group = matchEnabled.Match(answer).Groups[1];
        }
    }
}
