/*
 * Maps window-message ids registered by name to MessageRaiser objects, which pass incoming
 * messages on to subscribers. RegisterMessage gets the id from user32 and keeps one raiser per id,
 * so registering the same name twice returns the same raiser. RaiseMessage looks up a received
 * message number and passes wParam and lParam to that raiser's OnMessage handlers. It does nothing
 * for ids that were never registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    public class MessageRaiser
    {
        public int MessageId { get; set; }

        public event Action<nint, nint> OnMessage;

        internal void RaiseOnMessage(nint wParam, nint lParam)
        {
            OnMessage?.Invoke(wParam, lParam);
        }
    }

    public static class MessageHelper
    {
        private static readonly Dictionary<int, MessageRaiser> Raisers = new();

        [DllImport("user32.dll")]
        public static extern nint SendMessage(int hwnd, int msg, nint wParam, nint lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string lpString);

        public static MessageRaiser RegisterMessage(string message)
        {
            var id = RegisterWindowMessage(message);
            if (Raisers.TryGetValue(id, out var raiser))
            {
                return raiser;
            }

            raiser = new MessageRaiser
            {
                MessageId = id
            };

            Raisers[raiser.MessageId] = raiser;
            return raiser;
        }

        public static void RaiseMessage(int message, nint wParam, nint lParam)
        {
            if (!Raisers.TryGetValue(message, out var raiser))
            {
                return;
            }

            raiser.RaiseOnMessage(wParam, lParam);
        }
    }
}
