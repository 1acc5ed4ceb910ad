/*
 * Holds a server's status as plain properties with no behaviour; whatever reports it fills them
 * in. Most time, memory and CPU figures are kept as ready-made strings, while system totals,
 * counts and limits are kept as raw numbers. The nullable disk and temperature values can be left
 * null.
 */
using Rennodex.Panel3.Helpers;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// State of this server as the about route and the emergency channel report it.
    /// </summary>
    public class PublicServerInfo
    {
        public int Year { get; set; }
        public string[] Urls { get; set; }
        /// <summary>
        /// The property name is spelled ServiceClints and must be used that way by anything that
        /// reads or sets it.
        /// </summary>
        public ServiceClientInfo[] ServiceClints { get; set; }
        public string ContextIp { get; set; }
        public string SessionId { get; set; }
        public string Version { get; set; }
        public string WorkMode { get; set; }
        public string WorkSince { get; set; }
        public string UpTime { get; set; }
        public string Current { get; set; }
        public string Memory { get; set; }
        public string Cpu { get; set; }
        public double MemoryLimit { get; set; }
        public int MemoryCriticalCount { get; set; }
        public double SystemCpu { get; set; }
        public double SystemMemoryTotal { get; set; }
        public double SystemMemoryUsed { get; set; }
        public int ErrorCount { get; set; }
        public string LastError { get; set; }
        public string LastErrorTime { get; set; }
        public string LastErrorLogUrl { get; set; }
        public string LogUrl { get; set; }
        public string DataPath { get; set; }
        public double? DiskFree { get; set; }
        public double? DiskTotal { get; set; }
        /// <summary>
        /// Typed object, so any value can be stored here.
        /// </summary>
        public object MainServerVersion { get; set; }
        public int Threads { get; set; }
        public int Handles { get; set; }
        public double GcHeap { get; set; }
        public int[] GcCollections { get; set; }
        public string Os { get; set; }
        public string Runtime { get; set; }
        public string Architecture { get; set; }
        public int ProcessorCount { get; set; }
        public string MachineName { get; set; }
        public double? CpuTemperature { get; set; }
        public int WebClients { get; set; }
        public ChildProcessInfo[] ChildProcesses { get; set; }
        /// <summary>
        /// Only the ports are stored, with no process or owner beside them.
        /// </summary>
        public int[] TunnelPorts { get; set; }
    }
}
