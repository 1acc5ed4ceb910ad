/*
 * SignalR hub that connects the aggregator manager to a stored profile, disconnects it, and
 * toggles a child process; its constructor stores the hub context for use outside hub calls.
 */
using Rennodex.Panel.Instrument.Aggregator;
using Microsoft.AspNetCore.SignalR;

namespace Rennodex.Panel3.Communication
{
    public class AggregatorManagerChannel : Hub
    {
        /// <summary>
        /// Static because SignalR makes a new hub instance per call, so the process must outlive
        /// each instance between Run calls.
        /// </summary>
        static System.Diagnostics.Process _process;

        public AggregatorManagerChannel(IHubContext<AggregatorManagerChannel> hubContext)
        {
            HubContextProvider.AggregatorManagerChannel = hubContext;
        }

        public bool Connect(string profileId)
        {
            var profile = AggregatorProfileManager.Profiles[profileId];
            if (profile == null)
                return false;

            AggregatorManager.Instance.Connect(profile);
            return true;
        }

        public bool Disconnect()
        {
            AggregatorManager.Instance.Disconnect();
            return true;
        }

        public void Run(string param)
        {
            // Each call toggles: kill and clear a tracked process, otherwise start one.
            if (_process != null)
            {
                _process.Kill();
                _process = null;
            }
            else
                _process = System.Diagnostics.Process.Start("Rennodex.Panel3.exe", $"Port=5100");
        }

    }
}
