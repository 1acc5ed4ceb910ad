/*
 * Sends requests described by ReqArg and wraps each outcome, web errors included, in Response<T>
 * instead of throwing. The instance Send adds the newDb parameter, runs the header hook set by a
 * subclass, then calls the static Send with the stored base URL and stamps the result with _isMsd.
 * The static path builds an HttpWebRequest, writes any body for non-GET methods, and reads the
 * reply.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Analytic4.DBClient;

public abstract class BaseClient
{
    private Action<ReqArg> _setupHeaders = arg => { };
    private string _url;
    protected bool _isMsd;

    public string Url => _url;

    public Response<T> Send<T>(ReqArg reqArg)
    {
        // This is appended on every call, so a ReqArg sent twice carries newDb=1 twice.
        reqArg.AddQueryParam("newDb", "1");
        // The hook runs after the caller's own headers, so a header the caller already set keeps
        // its value.
        _setupHeaders(reqArg);

        return Send<T>(_url, reqArg).SetMsd(_isMsd);
    }

    public void SetSetupHeaders(Action<ReqArg> action)
    {
        _setupHeaders = action;
    }

    public void SetupUrl(string url)
    {
        _url = url;
    }

    public static Response<T> Send<T>(string url, ReqArg reqArg)
    {
        var httpWebRequest = CreateRequest(url, reqArg);
        var requestBody = string.Empty;
        // GET sends no body, so only other methods open the request stream.
        if (reqArg.RequestType != RequestType.Get)
        {
            Stream requestStream;
            try
            {
                // A failure to open the stream is returned as a Response carrying the exception
                // rather than thrown.
                requestStream = httpWebRequest.GetRequestStream();
            }
            catch (WebException ex)
            {
                return new Response<T>(httpWebRequest.RequestUri.ToString()).SetWebException(ex);
            }

            // Disposal at the end of this block closes the body before the response is requested.
            using var ownedRequestStream = requestStream;

            var obj = reqArg.Payload;
            if (obj != null)
            {
                byte[] postBytes;
                // Octet-stream payloads are written as the given byte array; any other payload
                // becomes UTF-8 JSON through JavaSerializer.
                if (reqArg.IsOctetStream)
                {
                    postBytes = obj as byte[];
                }
                else
                {
                    var json = JavaSerializer.SerializeToString(obj);
                    postBytes = Encoding.UTF8.GetBytes(json);
                }

                requestStream.Write(postBytes, 0, postBytes.Length);
            }
        }

        return GetResponse<T>(httpWebRequest, requestBody);
    }

    private static HttpWebRequest CreateRequest(string url, ReqArg reqArg)
    {
        var httpWebRequest = (HttpWebRequest)WebRequest.Create(reqArg.BuildFullUrl(url));
            
        httpWebRequest.ContentType = reqArg.IsOctetStream ? "application/octet-stream" : "application/json";
        httpWebRequest.Headers.Add("Prefer", "return=representation");
        httpWebRequest.Headers.Add("Prefer", "return=minimal");
            
        reqArg.FillHeader(httpWebRequest.Headers);

        switch (reqArg.RequestType)
        {
            case RequestType.Get:
                httpWebRequest.Method = "GET";
                break;
            case RequestType.Post:
                httpWebRequest.Method = "POST";
                break;
            case RequestType.Put:
                httpWebRequest.Method = "PUT";
                break;
            case RequestType.Patch:
                httpWebRequest.Method = "PATCH";
                break;
            case RequestType.Delete:
                httpWebRequest.Method = "DELETE";
                break;
        }

        // The timeout is in milliseconds, so this is 30 seconds.
        httpWebRequest.Timeout = 30000;
        return httpWebRequest;
    }

    private static Response<T> GetResponse<T>(HttpWebRequest httpWebRequest, string requestBody)
    {
        var result = new Response<T>(httpWebRequest.RequestUri.ToString());
        result.RequestBody = requestBody;
        HttpWebResponse response = null;

        try
        {
            // HttpWebRequest throws WebException for non-success statuses as well, so those
            // replies go through SetWebException, which reads the body but does not deserialize
            // it.
            response = (HttpWebResponse)httpWebRequest.GetResponse();
            result.SetResponce(response, true);
        }
        catch (WebException ex)
        {
            result.SetWebException(ex);
        }

        return result;
    }
}
