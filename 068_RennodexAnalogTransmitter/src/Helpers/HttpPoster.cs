using System.IO;
using System.Net;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет класс для отправки HTTP-запросов.
    /// </summary>
    public static class HttpPoster
    {
        /// <summary>
        /// Отправляет HTTP-запрос по указанному URL и возвращает ответ сервера.
        /// </summary>
        /// <param name="url">URL для отправки запроса.</param>
        /// <param name="method">Метод запроса. По умолчанию используется метод "GET".</param>
        /// <returns>Ответ сервера в виде строки.</returns>
        public static string Post(string url, string method = "GET")
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "text/html, application/xml;q=0.9, application/xhtml+xml, image/png, image/webp, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
            request.ContentType = "text/html";
            request.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64) Presto/2.12.388 Version/12.13";
            // Non-success status codes throw from GetResponse.
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    return "";
                }
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
