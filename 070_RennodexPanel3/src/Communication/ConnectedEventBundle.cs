/*
 * Bundles an Id and a Result string with an event that threads can wait on.
 */
using System.Threading;

namespace Rennodex.Panel3.Communication
{
    class ConnectedEventBundle
    {
        public string Id { get; set; }
        public string Result { get; set; }

        /// <summary>
        /// Starts unsignaled, so WaitOne blocks until Set is called.
        /// </summary>
        public ManualResetEvent Event { get; private set; } = new ManualResetEvent(false);
    }
}
