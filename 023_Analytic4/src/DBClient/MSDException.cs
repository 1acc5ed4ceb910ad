/*
 * Two exception types whose ToString returns diagnostic text. DBException keeps the status,
 * headers, request and both bodies of a failed call, plus an optional line printed first, and lays
 * them out as a readable report. MSDException simply returns the text it was built with.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Analytic4.DBClient;
public class DBException : Exception
{
    private const string JsonErrorOffset = "Json-Error-Offset";

    private string _responseBody;
    private string _requestBody;
    private Dictionary<string, string> _headers;
    private HttpStatusCode _code;

    private string _currentChromatogram;
    private string _request;

    public DBException(string responseBody, string request, string requestBody, Dictionary<string, string> headers, HttpStatusCode code, string currentChromatogram)
    {
        _request = request;
        _responseBody = responseBody;
        _requestBody = requestBody;
        _headers = headers;
        _code = code;
        _currentChromatogram = currentChromatogram;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(_currentChromatogram))
        {
            sb.AppendLine(_currentChromatogram);
        }

        // Prints the status as number and name, for example Status = 404 (NotFound).
        sb.AppendLine($"Status = {(int)_code} ({_code.ToString()})");
        sb.AppendLine();

        var headers = _headers;
        sb.AppendLine($"Headers:");
        if (headers != null)
        {
            foreach (var pair in headers)
            {
                sb.AppendLine($"{pair.Key}: {pair.Value}");
            }
        }

        sb.AppendLine();

        sb.AppendLine("ResponseBody:");
        sb.AppendLine(_responseBody);

        sb.AppendLine("Request: " + _request);

        if (!string.IsNullOrEmpty(_requestBody))
        {
            sb.AppendLine("RequestBody:");

            var isHandled = false;
            try
            {
                // When the headers carry a numeric Json-Error-Offset, the request body is split at
                // offset - 1 with a marker line between the parts. For offset 5 and body {"a":x},
                // the lines are {"a" then the marker then :x}.
                if (headers != null && headers.ContainsKey(JsonErrorOffset))
                {
                    var offsetStr = headers[JsonErrorOffset];
                    var erroffset = 0;
                    if (int.TryParse(offsetStr, out erroffset))
                    {
                        // isHandled is set before the substrings so the catch can reset it. An
                        // offset of 0, or one beyond length + 1, makes Substring throw, and the
                        // whole body is printed instead.
                        isHandled = true;
                        sb.AppendLine(_requestBody.Substring(0, erroffset - 1));
                        sb.AppendLine(" ERROR ------------------------------- ERROR ---------------------------------------- ERROR ");

                        sb.AppendLine(_requestBody.Substring(erroffset - 1));
                    }
                }
            }
            catch (Exception)
            {
                isHandled = false;
            }

            if (!isHandled)
            {
                sb.AppendLine(_requestBody);
            }
        }
        return sb.ToString();
    }
}

public class MSDException : Exception
{
    private string _text;

    public MSDException(string text)
    {
        this._text = text;
    }

    public override string ToString()
    {
        return _text;
    }
}
