/*
 * Describes one HTTP request for BaseClient: ReqArg collects the method, URL path segments, query
 * parameters, headers and payload through chained calls. QueryParams renders the query string.
 * SqlParams builds filter text, which ReqArg.Filter escapes into the flt parameter. The builder
 * methods return the same instance, so calls chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Analytic4.DBClient;

public class QueryParam
{
    public QueryParam(string name, object value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; set; }
    public object Value { get; set; }

    public override string ToString()
    {
        // Written as Name=Value using the value's ToString with no escaping; Filter escapes its
        // text before it reaches here.
        return Name + "=" + Value.ToString();
    }
}

public class QueryParams
{
    private List<QueryParam> _params;

    public static QueryParams Default()
    {
        return new QueryParams();
    }

    public void Add(QueryParam param)
    {
        // The list is created on the first Add, so an unused QueryParams holds nothing.
        if (_params == null)
        {
            _params = new List<QueryParam>();
        }

        _params.Add(param);
    }

    public override string ToString()
    {
        if (_params == null || _params.Count == 0)
        {
            return string.Empty;
        }

        // Two params give ?a=1&b=2; none gives an empty string, so the URL gets no bare ?.
        return "?" + string.Join("&", _params.Select(a => a.ToString()));
    }
}

public class SqlParams
{
    public static SqlParams Boolean(string name, bool value)
    {
        return new SqlParams().Bool(name, value);
    }
        
    public static SqlParams Equals(string name, string value)
    {
        return new SqlParams().Eq(name, value);
    }
        
    public static SqlParams Equals(string name, int value)
    {
        return new SqlParams().Eq(name, value);
    }

    /// <summary>
    /// Values are written unquoted: OrId("id", "1", "2") gives (id=1 or id=2), and a single value
    /// gives id=1 without parentheses.
    /// </summary>
    public static SqlParams OrId(string id, params string[] values)
    {
        var res = new SqlParams();
        var list = values.Select(a => id + "=" + a).ToArray();
        res._sb.Append(list.Length > 1 ? "(" + String.Join(" or ", list) + ")" : list[0]);
        return res;
    }

    private static string ConvertToString(params string[] param)
    {
        // Zero items give an empty string and one item is returned as is. More items are
        // space-joined inside parentheses with a leading space, so a and b give ( a b).
        switch (param.Length)
        {
            case 0:
                return "";
            case 1:
                return param[0];
            default:
                return "(" + param.Aggregate("", (acc, item) => acc + " " + item) + ")";
        }
    }

    /// <summary>
    /// The other expression is appended as plain text without parentheses, so a.And(b).Or(c) reads
    /// a and b or c.
    /// </summary>
    public SqlParams And(SqlParams param)
    {
        _sb.Append(" and ");
        _sb.Append(param.ToString());
        return this;
    }

    public SqlParams Or(SqlParams param)
    {
        _sb.Append(" or ");
        _sb.Append(param.ToString());
        return this;
    }

    public SqlParams Bool(string name, bool value)
    {
        _sb.Append(name + "=" + (value ? "true" : "false"));
        return this;
    }

    public SqlParams Eq(string name, string value)
    {
        // Single quotes are doubled, so it's becomes name='it''s'; a null value gives name=''.
        _sb.Append(name + "='" + value?.Replace("'", "''") + "'");
        return this;
    }

    public SqlParams Eq(string name, int value)
    {
        _sb.Append(name + "=" + value.ToString());
        return this;
    }

    public override string ToString()
    {
        return _sb.ToString();
    }

    private readonly StringBuilder _sb = new StringBuilder();

    /// <summary>
    /// Private, so instances come only from the static factories.
    /// </summary>
    private SqlParams()
    {
    }
}

public class ReqArg
{
    private readonly QueryParams _queryParams = new QueryParams();

    /// <summary>
    /// Maps header names to values and keeps the first value set for each name.
    /// </summary>
    private readonly Dictionary<string, string> _dic = new Dictionary<string, string>();
    private readonly List<string> _urls = new List<string>();

    public bool IsOctetStream { get; private set; }
    
    public static ReqArg Get(params string[] urls)
    {
        return Create(RequestType.Get, urls);
    }

    public static ReqArg Post(params string[] urls)
    {
        return Create(RequestType.Post, urls);
    }

    public static ReqArg Put(params string[] urls)
    {
        return Create(RequestType.Put, urls);
    }

    public static ReqArg Patch(params string[] urls)
    {
        return Create(RequestType.Patch, urls);
    }

    public static ReqArg Delete(params string[] urls)
    {
        return Create(RequestType.Delete, urls);
    }

    public static ReqArg Create(RequestType requestType, params string[] urls)
    {
        return new ReqArg(requestType).AddUrls(urls);
    }

    private ReqArg(RequestType requestType)
    {
        this.RequestType = requestType;
    }
        
    public bool NeedLongHeander { get; private set; }

    public ReqArg SetNeedLongHeader(bool value = true)
    {
        this.NeedLongHeander = value;
        return this;
    }

    public RequestType RequestType { get; private set; }
    public object Payload { get; private set; }

    public ReqArg AddQueryParam(string name, object value)
    {
        return AddQueryParam(new QueryParam(name, value));
    }

    public ReqArg AddHeader(string name, string value)
    {
        // Later calls with the same name are ignored, so the first value set for a header stays in
        // force.
        if (!_dic.ContainsKey(name))
        {
            _dic[name] = value;
        }

        return this;
    }

    public ReqArg AddQueryParam(QueryParam param)
    {
        _queryParams.Add(param);
        return this;
    }

    /// <summary>
    /// isOctetStream decides both the content type and whether BaseClient writes the payload as raw
    /// bytes or as JSON.
    /// </summary>
    public ReqArg AddPayload(object obj, bool isOctetStream = false)
    {
        Payload = obj;
        IsOctetStream = isOctetStream;
        return this;
    }

    private ReqArg AddUrls(params string[] urls)
    {
        // Null and empty segments are dropped, so Get("a", "", "b") yields the path /a/b.
        this._urls.AddRange(urls.Where(a => !string.IsNullOrEmpty(a)));
        return this;
    }

    private ReqArg Filter(string value)
    {
        // The text is escaped here, for example a space becomes %20, because QueryParam writes
        // values as given.
        AddQueryParam("flt", Uri.EscapeDataString(value));
        return this;
    }

    public ReqArg Filter(SqlParams sqlParams)
    {
        return Filter(sqlParams.ToString());
    }

    public ReqArg Columns(params string[] value)
    {
        // Columns("a", "b") adds col=a,b; OrderBy does the same under ord.
        AddQueryParam("col", string.Join(",", value));
        return this;
    }

    public ReqArg OrderBy(params string[] value)
    {
        AddQueryParam("ord", string.Join(",", value));
        return this;
    }

    public ReqArg Skp(int value)
    {
        AddQueryParam("skp", value);
        return this;
    }

    public ReqArg MsdSourceType(string type)
    {
        AddQueryParam("type", type);
        return this;
    }

    public string BuildFullUrl(string mainUrl)
    {
        // Segments are joined with / after mainUrl, followed by the query string. With mainUrl
        // base, segments auth and login, and newDb=1, this gives base/auth/login?newDb=1.
        return _urls.Aggregate(mainUrl, (acc, item) => acc + "/" + item) + _queryParams.ToString();
    }

    public void FillHeader(WebHeaderCollection headers)
    {
        foreach (var pair in _dic)
        {
            headers.Add(pair.Key, pair.Value);
        }
    }
}

public enum RequestType
{
    Get,
    Post,
    Put,
    Patch,
    Delete
}
