/*
 * Wraps user32 message calls so that a named window message can be broadcast to top-level windows.
 * SendBroadcastMessage registers each name once and caches the returned id in a locked dictionary.
 * It then sends with a timeout and the abort-if-hung flag, so one hung window cannot stall the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет методы для отправки сообщений между процессами в Windows.
    /// </summary>
    public static class MessageHelper
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(int hwnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(
       IntPtr hWnd,
       int msg,
       IntPtr wParam,
       IntPtr lParam,
       int flags,
       int timeout,
       out IntPtr result);
        private const int SMTO_ABORTIFHUNG = 0x0002;
        private const int BroadcastTimeoutMs = 1000;

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegisterWindowMessage(string lpString);

        private static readonly Dictionary<string, int> Messages = new Dictionary<string, int>();

        /// <summary>
        /// Отправляет широковещательное сообщение с указанными параметрами.
        /// </summary>
        /// <param name="message">Имя сообщения.</param>
        /// <param name="wParam">Параметр сообщения wParam.</param>
        /// <param name="lParam">Параметр сообщения lParam.</param>
        public static void SendBroadcastMessage(string message, IntPtr wParam, IntPtr lParam)
        {
            int m;
            lock (Messages)
            {
                if (!Messages.TryGetValue(message, out m))
                {
                    // A failed registration caches 0. The name is then not registered again, and
                    // every later send for it returns at the check below.
                    m = Messages[message] = RegisterWindowMessage(message);
                }
            }
            if (m == 0) return;
            SendMessageTimeout(HwndBroadcast, m, wParam, lParam, SMTO_ABORTIFHUNG, BroadcastTimeoutMs, out _);
        }

        /// <summary>
        /// 0xFFFF is HWND_BROADCAST, the handle that addresses all top-level windows.
        /// </summary>
        private static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);
    }
}
