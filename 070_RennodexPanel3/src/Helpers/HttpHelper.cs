/*
 * Synchronous HTTP helpers. Each call creates its own HttpClient, blocks on the task result, and
 * returns the response, a deserialized JSON body, or a downloaded file path. Non-200 statuses give
 * default(T) or null rather than an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers
{
    public static class HttpHelper
    {
        public static HttpResponseMessage GetResponse(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);
                // 10,000,000 ms is about 2 hours 47 minutes.
                client.Timeout = TimeSpan.FromMilliseconds(10000000);
                return client.GetAsync(new Uri(url)).Result;
            }
        }
        public static HttpResponseMessage Post(string url, string content)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                client.BaseAddress = new Uri(url);
                client.Timeout = TimeSpan.FromMilliseconds(10000000);
                return client.SendAsync(request).Result;
            }
        }
        public static T GetTypedResponse<T>(string url)
        {
            HttpResponseMessage respond = GetResponse(url);
            // Any status other than 200, including other 2xx codes such as 204, gives default(T),
            // which is null for reference types.
            if (respond.StatusCode != HttpStatusCode.OK)
                return default(T);

            string res = respond.Content.ReadAsStringAsync().Result;
            return Serializer.JsonDeserializeFromString<T>(res, null);
        }

        public static string GetFile(string url, string fileName, string targetDir)
        {
            // The request goes to url plus a slash plus fileName, and the same fileName names the
            // local copy. For example, base and a.bin request base/a.bin and write
            // targetDir/a.bin.
            HttpResponseMessage respond = GetResponse(url + "/" + fileName);
            if (respond.StatusCode != HttpStatusCode.OK)
                return null;

            Directory.CreateDirectory(targetDir);
            var path = Path.Combine(targetDir, fileName);
            // FileMode.Create overwrites an existing file, and the copy finishes before the path
            // is returned.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                respond.Content.CopyToAsync(fs).Wait();
                return path;
            }
        }
        public static string GetFileEx(string url, string fileName, string targetDir)
        {
            // Unlike GetFile, url is requested as given, and fileName only names the local file.
            HttpResponseMessage respond = GetResponse(url);
            if (respond.StatusCode != HttpStatusCode.OK)
                return null;

            Directory.CreateDirectory(targetDir);
            var path = Path.Combine(targetDir, fileName);
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                respond.Content.CopyToAsync(fs).Wait();
                return path;
            }
        }

    }
}
