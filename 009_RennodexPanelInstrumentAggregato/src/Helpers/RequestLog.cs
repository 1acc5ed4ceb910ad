/*
 * Formats results of Analytic4.DBClient calls as one-line log text. It gives the request method
 * and URL, then either the status code, description and truncated body, or the transport error
 * when no response came, and finally the truncated request body if one was sent.
 */
using System.Net;
using Analytic4.DBClient;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public static class RequestLog
    {

        public const int TextLength = 2000;

        /// <summary>
        /// The method name comes only from a WebException's HttpWebResponse, so calls without one
        /// show just the URL. The description falls back to the Status enum name.
        /// </summary>
        public static string Describe<T>(Response<T> response)
        {
            if (response == null)
                return "<ответа нет>";

            var exception = response.WebException;
            var httpResponse = exception?.Response as HttpWebResponse;

            string requestInfo = Join(SafeMethod(httpResponse), response.Url);
            string statusInfo;

            if (!response.NoResponce)
                statusInfo = Describe(requestInfo, (int)response.Status, SafeDescription(httpResponse) ?? response.Status.ToString(), response.ResponceString);
            else
                statusInfo = $"{requestInfo} -> нет ответа ({exception?.Status}: {exception?.Message})";

            if (!string.IsNullOrEmpty(response.RequestBody))
                return statusInfo + ", запрос: " + Truncate(response.RequestBody);

            return statusInfo;
        }

        public static string Describe(string request, int code, string description, string body)
        {
            return $"{request} -> {code} {description}, ответ: {Truncate(body)}";
        }

        /// <summary>
        /// Blank text becomes a placeholder; text over 2000 characters is cut to its first 2000
        /// plus "...", 2003 in all.
        /// </summary>
        public static string Truncate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "<пусто>";

            if (text.Length > TextLength)
                return text.Substring(0, TextLength) + "...";

            return text;
        }
        private static string Join(string method, string url)
        {
            if (!string.IsNullOrEmpty(method))
                return method + " " + url;

            return url;
        }

        /// <summary>
        /// Any exception from reading the property becomes null, so this method cannot throw.
        /// </summary>
        private static string SafeMethod(HttpWebResponse response)
        {
            try
            {
                return response?.Method;
            }
            catch
            {
                return null;
            }
        }

        private static string SafeDescription(HttpWebResponse response)
        {
            try
            {
                return string.IsNullOrEmpty(response?.StatusDescription) ? null : response.StatusDescription;
            }
            catch
            {
                return null;
            }
        }
    }
}
