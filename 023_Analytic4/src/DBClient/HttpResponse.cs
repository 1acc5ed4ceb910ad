/*
 * Response<T> records one HTTP call's result: status, headers, raw body text, the deserialized
 * item or items, or the WebException. It counts as successful only when a reply arrived and no
 * exception was stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Analytic4.DBClient;

public class Response<T>
{
    public string Url { get; }

    public Response(string url)
    {
        Url = url;
    }

    public bool NoResponce { get; set; }

    private WebException _webException;

    public bool IsMsd { get; private set; }

    public Response<T> SetMsd(bool value)
    {
        IsMsd = value;
        return this;
    }

    public bool IsSuccessful => !NoResponce && !HasException;

    public string ResponceString { get; private set; }

    public string RequestBody { get; set; }

    public Dictionary<string, string> ResponceHeaders { get; private set; }

    public T item { get; set; }
    public T[] items { get; set; }

    public HttpStatusCode Status { get; set; }

    public bool HasException => _webException != null;

    public WebException WebException => _webException;

    public Response<T> SetWebException(WebException ex)
    {
        _webException = ex;
        // An error reply, if present, still fills status, headers and body text, but is never
        // deserialized.
        SetResponce(ex.Response, false);
        return this;
    }

    public void SetResponce(WebResponse response, bool deserialize)
    {
        // This happens when a WebException carries no reply, and ResponceHeaders then stays null.
        if (response == null)
        {
            NoResponce = true;
            return;
        }

        if (response is HttpWebResponse webResponse) Status = webResponse.StatusCode;

        ResponceHeaders = new Dictionary<string, string>();
        for (var i = 0; i < response.Headers.Count; i++)
        {
            ResponceHeaders[response.Headers.Keys[i]] = response.Headers[i];
        }

        var responseStream = response.GetResponseStream();
        if (responseStream != null)
            using (var reader = new StreamReader(responseStream))
            {
                var str = reader.ReadToEnd();
                ResponceString = str;

                // Empty skips parsing. Only the first character is checked: [{...},{...}] gives
                // two items with item set to the first, [] gives an empty items array and a
                // default item, and anything else becomes one item wrapped in a one-element array.
                if (deserialize && typeof(T) != typeof(Empty))
                {
                    if (str.StartsWith("["))
                    {
                        items = JavaSerializer.DeserializeFromString<T[]>(str);
                        item = items.FirstOrDefault();
                    }
                    else
                    {
                        item = JavaSerializer.DeserializeFromString<T>(str);
                        items = new[] { item };
                    }
                }
            }
    }
}

public class MethodDummy
{
    public MethodDummy()
    {
        name = "dummy";
    }

    public string name { get; set; }
}
