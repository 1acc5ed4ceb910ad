/*
 * Builds service URLs from one server entry. In expert mode a non-empty DbUrl or A4Url is used on
 * its own, without a suffix. Otherwise the main URL plus a fixed API path is used.
 */
using System;

namespace Analytic4.Client
{
    public class DataUrls
    {
        private const string HttpPrefix = "http";
        
        public string Name { get; set; }
        public string MainUrl { get; set; }

        public bool ExpertMode { get; set; }

        public bool NewDb { get; set; }

        public string DbUrl { get; set; }

        public string A4Url { get; set; }

        public static string CorrectUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            while (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            // The check ignores case and also accepts https, because "https" starts with "http".
            if (!url.ToLower().StartsWith(HttpPrefix))
                return "http://" + url;
            return url;
        }

        private string SelectUrl(string altUrl, string adds)
        {
            if (!ExpertMode || string.IsNullOrEmpty(altUrl))
                return CorrectUrl(MainUrl) + adds;
            else
                return CorrectUrl(altUrl);
        }

        public string GetMainUrl()
        {
            return CorrectUrl(MainUrl);
        }
        public string GetDbUrl()
        {
            return SelectUrl(DbUrl, "/api/a4/v1");
        }

        public string GetA4Url()
        {
            return SelectUrl(A4Url, "/api/a4/v1");
        }

        public string GetAuthUrl()
        {
            // The auth URL always comes from MainUrl and ignores expert mode.
            return CorrectUrl(MainUrl) + "/api/auth/v1";
        }
    }
}
