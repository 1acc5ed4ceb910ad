/*
 * A process-wide static relay that forwards a message to one of two settable delegates, a general
 * one and a rec one. A message sent while its delegate is unset is dropped.
 */
using System;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
    public static class CommonMsg
    {
        public static Action<object> MessageDelegate { get; set; }
        
        public static Action<object> RecMessageDelegate { get; set; }

        public static void SendMessage(object message)
        {
            MessageDelegate?.Invoke(message);
        }
        
        public static void SendRecMessage(object message)
        {
            RecMessageDelegate?.Invoke(message);
        }
    }
}
