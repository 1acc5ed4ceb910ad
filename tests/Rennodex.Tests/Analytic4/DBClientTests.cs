/*
 * Tests A4DBClient against a one-shot HttpListener on loopback. Each test starts a listener that
 * answers one request with a fixed status and JSON body, and points a fresh client at its URL. It
 * then compares the method, raw URL and body the listener saw with the response the client parsed.
 * The client's JSON serializer is a static setting, so each client built here first installs one
 * based on System.Text.Json.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Analytic4.DBClient;
using Analytic4.Model;
using Xunit;

namespace Rennodex.Tests.Analytic4Tests;

/// <summary>
/// The database client against a listener on 127.0.0.1 that the client's URL setting points at.
/// </summary>
public class DBClientTests
{
    private sealed class JsonTextSerializer : IJavaSerializer
    {
        /// <summary>
        /// Nulls are left out, so a project with only a name serialises to {"name":"Gas"}.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        public string Serialize(object obj) => JsonSerializer.Serialize(obj, Options);
        public T Deserialize<T>(string value) => JsonSerializer.Deserialize<T>(value, Options);
    }

    private sealed record Received(string Method, string Url, string Body);

    /// <summary>Answers one request with the given status and body and reports what came in.</summary>
    private static (string url, Task<Received> received) Serve(HttpStatusCode status, string reply)
    {
        // Binding a TcpListener to port 0 finds a free port, which is released before HttpListener
        // takes it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Waits up to 30 seconds for one request, reads its body as UTF-8, replies, and closes the
        // listener in finally; if the request never comes, awaiting the task fails.
        var received = Task.Run(async () =>
        {
            try
            {
                var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var request = new Received(context.Request.HttpMethod, context.Request.RawUrl, await reader.ReadToEndAsync());
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
                return request;
            }
            finally
            {
                listener.Close();
            }
        });
        // Returned without a trailing slash; request paths then arrive as, for example,
        // "/projects?newDb=1".
        return ($"http://127.0.0.1:{port}", received);
    }

    /// <summary>A stream that hands out at most four bytes per read, as a network stream may.</summary>
    private sealed class ShortReadStream(byte[] data) : MemoryStream(data)
    {
        /// <summary>
        /// With ten bytes, the reads return 4, 4, 2 and then 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));
    }

    private static A4DBClient Client(string url)
    {
        // The serializer is static and process-wide, so it is set before each client is built.
        JavaSerializer.Serializer = new JsonTextSerializer();
        var client = new A4DBClient();
        client.SetupUrl(url);
        return client;
    }

    [Fact]
    public async Task CreateProject_PostsProjectAndReadsNewId()
    {
        var (url, received) = Serve(HttpStatusCode.Created, "{\"id\":\"p-7\"}");

        var response = Client(url).CreateProject(new A4Project { name = "Gas" });

        var request = await received;
        Assert.Equal("POST", request.Method);
        // Every request seen in these tests carries newDb=1.
        Assert.Equal("/projects?newDb=1", request.Url);
        Assert.Equal("{\"name\":\"Gas\"}", request.Body);
        Assert.True(response.IsSuccessful);
        Assert.Equal("p-7", response.item.id);
    }

    [Fact]
    public async Task GetProjects_ArrayReplyFillsItems()
    {
        var (url, received) = Serve(HttpStatusCode.OK, "[{\"id\":\"a\",\"name\":\"A\"},{\"id\":\"b\",\"name\":\"B\"}]");

        var response = Client(url).GetProjects();

        Assert.Equal("GET", (await received).Method);
        Assert.Equal(new[] { "a", "b" }, response.items.Select(p => p.id));
        // item is the first element of the array reply.
        Assert.Equal("A", response.item.name);
    }

    [Fact]
    public async Task ErrorReply_IsFailedResponseWithStatusAndText()
    {
        var (url, received) = Serve(HttpStatusCode.NotFound, "{\"message\":\"no project\"}");

        var response = Client(url).DeleteProject("x");

        Assert.Equal("/projects/x?newDb=1", (await received).Url);
        Assert.False(response.IsSuccessful);
        Assert.Equal(HttpStatusCode.NotFound, response.Status);
        // ResponceString keeps the error body text.
        Assert.Contains("no project", response.ResponceString);
    }

    [Fact]
    public async Task UploadDeviceMethod_ShortReadsStillSendWholeStream()
    {
        var (url, received) = Serve(HttpStatusCode.OK, "{}");

        Client(url).UploadDeviceMethodFileFromStream("p", 3, new ShortReadStream(Encoding.ASCII.GetBytes("0123456789")));

        var request = await received;
        Assert.Equal("/projects/p/device-method/3?newDb=1", request.Url);
        // All ten bytes arrive even though each read yields at most four, so the client keeps
        // reading until the stream ends.
        Assert.Equal("0123456789", request.Body);
    }
}
