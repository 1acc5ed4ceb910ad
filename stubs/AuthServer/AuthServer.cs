// Stand-in for the Analytic 4 sign-in service (auth_url), which is not in the repository. It answers the calls of
// Analytic4's AuthClient: POST login (login and password of a user of its users file), POST access (a short
// token), POST refresh (a long token in Refresh-Token), POST confirm, and GET parse, which answers the user in the
// X-User header for a short token in Authorization. Tokens are random and known only to this process: parse,
// access and refresh accept only tokens it issued, and answer 401 for any other.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Rennodex.Stubs.AuthServer;

public sealed class AuthServer : IDisposable
{
    private const int ShortTtl = 300;
    private const int LongTtl = 3600;

    private readonly HttpListener _listener = new();
    private readonly User[] _users;
    private readonly ConcurrentDictionary<string, User> _shortTokens = new();
    private readonly ConcurrentDictionary<string, User> _longTokens = new();

    public AuthServer(int port, string usersFile)
    {
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _users = JsonSerializer.Deserialize<User[]>(File.ReadAllText(usersFile));
    }

    /// <summary>Base address to give the panel as auth_url.</summary>
    public string Url { get; }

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

            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception)
            {
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
            }
            context.Response.Close();
        }
    }

    private void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        var route = request.Url?.AbsolutePath.Trim('/').ToLowerInvariant();
        var shortToken = request.Headers["Authorization"];
        var longToken = request.Headers["Refresh-Token"];
        User user;
        switch ((request.HttpMethod, route))
        {
            case ("POST", "login"):
                var login = JsonSerializer.Deserialize<Login>(new StreamReader(request.InputStream).ReadToEnd());
                user = _users.FirstOrDefault(u => u.login == login?.login && u.password == login?.password);
                if (user == null)
                    break;
                Issue(response, user, newLongToken: true);
                return;
            case ("POST", "access"):
                if (!Known(_shortTokens, shortToken, out user))
                    break;
                Issue(response, user, newLongToken: true);
                return;
            case ("POST", "refresh"):
                if (!Known(_longTokens, longToken, out user))
                    break;
                Issue(response, user, newLongToken: false);
                return;
            case ("POST", "confirm"):
                if (!Known(_longTokens, longToken, out _))
                    break;
                return;
            case ("GET", "parse"):
                if (!Known(_shortTokens, shortToken, out user))
                    break;
                response.Headers["X-User"] = JsonSerializer.Serialize(user.ToA4User());
                return;
            default:
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
        }
        response.StatusCode = (int)HttpStatusCode.Unauthorized;
    }

    private static bool Known(ConcurrentDictionary<string, User> tokens, string token, out User user)
    {
        user = null;
        return !string.IsNullOrEmpty(token) && tokens.TryGetValue(token, out user);
    }

    /// <summary>
    /// A new short token, and a new long token on a sign-in, in the headers; the user in the body.
    /// </summary>
    private void Issue(HttpListenerResponse response, User user, bool newLongToken)
    {
        var shortToken = NewToken();
        _shortTokens[shortToken] = user;
        response.Headers["Authorization"] = shortToken;
        response.Headers["Authorization-Ttl"] = ShortTtl.ToString();
        if (newLongToken)
        {
            var longToken = NewToken();
            _longTokens[longToken] = user;
            response.Headers["Refresh-Token"] = longToken;
            response.Headers["Refresh-Token-Ttl"] = LongTtl.ToString();
        }
        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(user.ToA4User()));
        response.ContentType = "application/json";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    public void Dispose()
    {
        _listener.Close();
    }

    private sealed class Login
    {
        public string login { get; set; }
        public string password { get; set; }
    }

    private sealed class User
    {
        public string login { get; set; }
        public string password { get; set; }
        public string userId { get; set; }
        public string roleId { get; set; }
        public string profile { get; set; }
        public string[] permissions { get; set; } = Array.Empty<string>();

        public object ToA4User() => new { userId, roleId, permissions, profile };
    }
}
