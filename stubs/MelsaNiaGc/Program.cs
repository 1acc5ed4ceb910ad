// Stand-in for the MelsaNia gas chromatograph: runs MelsaNiaGc on 127.0.0.1 at the port given as
// the first argument (default 9720), with the serial number given as the second (default
// MN-000001), until the process is stopped.
namespace Rennodex.Stubs.MelsaNiaGc;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 9720;
        var serial = args.Length > 1 ? args[1] : "MN-000001";
        using var gc = new MelsaNiaGc(port, serial);
        gc.Start();
        Console.WriteLine($"MelsaNia GC {serial} on 127.0.0.1:{port}");
        Thread.Sleep(Timeout.Infinite);
    }
}
