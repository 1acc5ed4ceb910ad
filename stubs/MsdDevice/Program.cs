// Stand-in for the MSD hardware: runs MsdDevice on 127.0.0.1 at the port given as the first argument
// (default 5300), with the serial number given as the second (default MSD0001), until the process is stopped.
namespace Rennodex.Stubs.MsdDevice;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5300;
        var serial = args.Length > 1 ? args[1] : "MSD0001";
        using var device = new MsdDevice(port, serial);
        device.Start();
        Console.WriteLine($"MSD stand-in {serial} on 127.0.0.1:{device.Port}");
        Thread.Sleep(Timeout.Infinite);
    }
}
