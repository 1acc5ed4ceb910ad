/*
 * Posts objects as UTF-8 JSON to a message server over one shared HttpClient, either to the main
 * endpoint or to the same address with rec appended. The base address comes from the msg_url
 * command-line option, with a built-in default. Each send is synchronous and blocks the caller for
 * at most the three-second timeout. Failures are logged and never thrown, and sends slower than
 * 500 ms are logged together with thread pool counts.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;


namespace Rennodex.Panel3.Helpers
{
    public static class MsgHelper
    {
        const int SlowSendMs = 500;

        /// <summary>
        /// Shared by all sends; pooled connections are replaced after two minutes so a changed
        /// server address is resolved again.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(2) }) { Timeout = TimeSpan.FromSeconds(3) };

        static string MessageServerUrl => CommandLine.msg_url ?? "http://msg:8080/ws/pnl";
        static string RecMessageServerUrl => (CommandLine.msg_url ?? "http://msg:8080/ws/pnl") + "rec";

        public static void SendMessage(object message) => Send(MessageServerUrl, message);
        public static void SendRecMessage(object message) => Send(RecMessageServerUrl, message);

        static void Send(string url, object message)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                // The short token from the auth client registered for ChromatogramUploader.AuthUrl
                // is sent as the raw Authorization value; without a token the header is left off.
                string? ctoken = AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].ShortToken;                
                if (!string.IsNullOrEmpty(ctoken)) 
                    request.Headers.Add("Authorization", ctoken);
                request.Content = new StringContent(Serializer.JsonSerializeToString(message));
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };

                // Any HTTP status counts as sent; only transport errors and the timeout reach the
                // catch.
                using var response = Client.Send(request);

                if (sw.ElapsedMilliseconds > SlowSendMs)
                    EventsLogger.Info("MessageHelper", $"Сообщение на сервер {url} отправлено за {sw.ElapsedMilliseconds} мс; {ThreadPoolState()}");
            }
            catch (Exception e)
            {
                EventsLogger.Info("MessageHelper", $"Сообщение на сервер {url} не отправлено. Причина {e.Message} Длительность {sw.ElapsedMilliseconds} мс; {ThreadPoolState()}");
            }
        }

        static string ThreadPoolState()
        {
            return $"пул: потоков {ThreadPool.ThreadCount}, работ в очереди {ThreadPool.PendingWorkItemCount}";
        }
    }
}
