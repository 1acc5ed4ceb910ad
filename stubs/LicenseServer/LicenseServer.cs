// Stand-in for the Analytic 4 licence service (GET <anl host>/api/n4/v1/license/check_license?name=&number=),
// which is not in the repository. It refuses every licence: the answer lists every serial number it
// was asked about as not licensed, and a request without serial numbers is answered 403. The other paths are
// those of the Analytic 4 data service (DataServer), so that one address serves as anl_url and db_url.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Rennodex.Stubs.LicenseServer;

public sealed class LicenseServer : IDisposable
{
    private const string CheckPath = "/api/n4/v1/license/check_license";
    private readonly HttpListener _listener = new();

    public LicenseServer(int port)
    {
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
    }

    /// <summary>Base address to give the panel as anl_url.</summary>
    public string Url { get; }

    /// <summary>What the data service has received.</summary>
    public DataServer Data { get; } = new();

    public void Start()
    {
        _listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            var response = context.Response;
            if (!string.Equals(context.Request.Url?.AbsolutePath, CheckPath, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (!Data.Answer(context.Request, response))
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                }
                catch (Exception)
                {
                    response.StatusCode = (int)HttpStatusCode.BadRequest;
                }
                response.Close();
                continue;
            }

            var serials = (context.Request.QueryString["number"] ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (serials.Length == 0)
            {
                response.StatusCode = (int)HttpStatusCode.Forbidden;
                response.Close();
                continue;
            }

            var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(serials));
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body);
            response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
