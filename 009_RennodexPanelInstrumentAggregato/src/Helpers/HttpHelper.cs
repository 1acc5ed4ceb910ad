/*
 * Synchronous wrappers over HttpClient for GET, JSON POST, typed GET and file download. Each call
 * creates and disposes its own client and blocks on the task result, so the calling thread waits
 * for the whole exchange. GetTypedResponse and GetFile build on GetResponse and give up on any
 * status other than 200 OK.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    internal static class HttpHelper
    {
        public static HttpResponseMessage GetResponse(string url)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);
                // 10,000,000 ms is about 2 hours 47 minutes.
                client.Timeout = TimeSpan.FromMilliseconds(10000000);

                return client.GetAsync(new Uri(url)).Result;
            }
        }

        public static HttpResponseMessage Post(string url, string content, Action<HttpRequestMessage> mod)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                client.BaseAddress = new Uri(url);
                client.Timeout = TimeSpan.FromMilliseconds(10000000);

                // The optional callback can change the request before it is sent, for example to
                // add headers. A null callback skips this step.
                if (mod != null)
                {
                    mod(request);
                }

                return client.SendAsync(request).Result;
            }
        }

        public static T GetTypedResponse<T>(string url)
        {
            var response = GetResponse(url);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // For reference types this is null.
                return default(T);
            }

            var readeResult = response.Content.ReadAsStringAsync().Result;
            return Serializer.JsonDeserializeFromString<T>(readeResult);
        }

        public static string GetFile(string url, string fileName, string targetDir)
        {
            // The name is appended after a slash, so base "x" with "a.bin" requests "x/a.bin".
            var response = GetResponse(url + "/" + fileName);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            Directory.CreateDirectory(targetDir);

            var contentPath = Path.Combine(targetDir, fileName);
            // FileMode.Create overwrites an existing file of the same name. The path is returned
            // only after the copy has finished.
            using (var file = new FileStream(contentPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                response.Content.CopyToAsync(file).Wait();
                return contentPath;
            }
        }
    }
}
