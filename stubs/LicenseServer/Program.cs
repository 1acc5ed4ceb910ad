// Stand-in for the Analytic 4 licence and data services: runs LicenseServer on 127.0.0.1 at the port given
// as the first argument (default 8080) until the process is stopped.
namespace Rennodex.Stubs.LicenseServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 8080;
        using var server = new LicenseServer(port);
        server.Start();
        Console.WriteLine($"Licence (refuses every licence) and data service stand-in on {server.Url}");
        Thread.Sleep(Timeout.Infinite);
    }
}
