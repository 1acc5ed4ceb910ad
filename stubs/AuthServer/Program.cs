// Stand-in for the Analytic 4 sign-in service: runs AuthServer on 127.0.0.1 at the port given as the first
// argument (default 8081) with the users of the file given as the second (default users.json beside the program)
// until the process is stopped.
namespace Rennodex.Stubs.AuthServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 8081;
        var users = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "users.json");
        using var server = new AuthServer(port, users);
        server.Start();
        Console.WriteLine($"Sign-in service stand-in on {server.Url}, users from {users}");
        Thread.Sleep(Timeout.Infinite);
    }
}
