namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Answer to a request to start an emulator or a log player: the server port of the started
    /// process, or an error code and, for a busy port, the configuration that holds it.
    /// </summary>
    public class EmulatorRunResult
    {
        public int Port { get; set; }
        public string Error { get; set; }
        public string BusyBy { get; set; }
    }
}
