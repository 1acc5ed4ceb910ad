// Stand-in for the Analytic 4 data service (db_url), which is not in the repository. It answers the calls that
// the panel's chromatogram uploader makes: GET info; POST and PUT projects/<p>/injections-part (a chromatogram,
// then its confirmation by guid, which gives it its id); GET and PUT projects/<p>/injections (flt=id=N or
// flt=recording=true); POST, PATCH (skp=offset) and GET projects/<p>/samples/<id>_<x|y>_<channel>. It keeps
// what it receives in memory, so that it can be read back with the same GET calls.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Rennodex.Stubs.LicenseServer;

public sealed class DataServer
{
    private readonly ConcurrentDictionary<string, JsonObject> _parts = new();
    private readonly ConcurrentDictionary<(string Project, int Id), JsonObject> _injections = new();
    private readonly ConcurrentDictionary<(string Project, string Name), List<double>> _samples = new();
    private int _lastId;

    /// <summary>
    /// Answers a request of the data service; false when the path is none of its routes.
    /// </summary>
    public bool Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        var path = request.Url!.AbsolutePath.Trim('/').Split('/');
        var body = request.HasEntityBody ? new StreamReader(request.InputStream).ReadToEnd() : null;
        if (path is ["info"])
        {
            Write(response, new JsonObject
            {
                ["program"] = "Analytic 4 data service stand-in", ["date"] = DateTime.Now.ToString("s"),
                ["count"] = _injections.Count, ["ip"] = "127.0.0.1", ["version"] = 40,
            });
            return true;
        }
        if (path.Length < 3 || path[0] != "projects")
            return false;

        var project = path[1];
        switch (request.HttpMethod, path[2], path.Length)
        {
            case ("POST", "injections-part", 3):
                var part = JsonNode.Parse(body!)!.AsObject();
                var partId = Interlocked.Increment(ref _lastId);
                _parts[request.QueryString["guid"] ?? ""] = part;
                Write(response, new JsonObject { ["id"] = partId });
                return true;
            case ("PUT", "injections-part", 3):
                var confirm = JsonNode.Parse(body!)!.AsObject();
                if (!_parts.TryRemove(confirm["guid"]!.GetValue<string>(), out var injection))
                    return Fail(response, "Part not found");
                var id = Interlocked.Increment(ref _lastId);
                injection["id"] = id;
                _injections[(project, id)] = injection;
                Write(response, new JsonObject { ["id"] = id });
                return true;
            case ("PUT", "injections", 4):
                id = int.Parse(path[3]);
                if (!_injections.ContainsKey((project, id)))
                    return Fail(response, $"Analysis: '{id}' in project '{project}' - missing");
                var update = JsonNode.Parse(body!)!.AsObject();
                update["id"] = id;
                _injections[(project, id)] = update;
                return true;
            case ("GET", "injections", 3):
                var filter = request.QueryString["flt"] ?? "";
                var found = _injections.Where(i => i.Key.Project == project).OrderBy(i => i.Key.Id).Select(i => i.Value)
                    .Where(i => filter == "recording=true" ? i["recording"]?.GetValue<bool>() == true
                        : !filter.StartsWith("id=") || filter == $"id={i["id"]}");
                Write(response, new JsonArray(found.Select(i => i.DeepClone()).ToArray()));
                return true;
            case ("POST", "samples", 4):
                _samples[(project, path[3])] = JsonSerializer.Deserialize<List<double>>(body!)!;
                return true;
            case ("PATCH", "samples", 4):
                var samples = _samples.GetOrAdd((project, path[3]), _ => new List<double>());
                var skip = int.Parse(request.QueryString["skp"] ?? "0");
                lock (samples)
                {
                    // An offset past the end is refused with the count kept, from which the sender resumes.
                    if (skip > samples.Count)
                    {
                        response.Headers["Skp"] = samples.Count.ToString();
                        return Fail(response, "Offset past the end");
                    }
                    samples.RemoveRange(skip, samples.Count - skip);
                    samples.AddRange(JsonSerializer.Deserialize<List<double>>(body!)!);
                }
                return true;
            case ("GET", "samples", 4):
                if (!_samples.TryGetValue((project, path[3]), out samples))
                    return Fail(response, "Samples not found");
                lock (samples)
                    Write(response, new JsonArray(samples.Select(s => (JsonNode)s).ToArray()));
                return true;
        }
        return false;
    }

    private static bool Fail(HttpListenerResponse response, string message)
    {
        response.StatusCode = (int)HttpStatusCode.BadRequest;
        response.OutputStream.Write(Encoding.UTF8.GetBytes(message));
        return true;
    }

    private static void Write(HttpListenerResponse response, JsonNode value)
    {
        var body = Encoding.UTF8.GetBytes(value.ToJsonString());
        response.ContentType = "application/json";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
    }
}
