using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Rennodex.Converter.Logger;

namespace Rennodex.PowerTools.Helpers
{
    /// <summary>
    /// Turns the computer off: on the power monitor's shutdown command (mains lost, battery below the
    /// set level) and on the ModBus shutdown command. The same system commands the scheduler uses.
    /// </summary>
    public static class ShutdownHelper
    {
        public static void Shutdown()
        {
            try
            {
                EventsLogger.Info(nameof(ShutdownHelper), "Выключаем компьютер");
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    Process.Start("cmd", "/c shutdown -s -f -t 00");
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    Process.Start("shutdown", "now");
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(ShutdownHelper), ex, "Shutdown");
            }
        }
    }
}
