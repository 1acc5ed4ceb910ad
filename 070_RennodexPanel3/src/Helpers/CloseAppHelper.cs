/*
 * Shuts the panel down once it has no more work. Close starts a background check that holds
 * AggregatorProfileManager.LockSave and polls for about five seconds, abandoning the shutdown as
 * soon as the panel is useful. It then waits again through WaitHelper. If the panel is still idle,
 * it saves the active aggregator's settings, disconnects, and exits the process with code 1.
 */
using System;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel3.Helpers
{
    public static class CloseAppHelper
    {
        public static void Close(Func<bool> isUsefulDelegate)
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                lock (AggregatorProfileManager.LockSave)
                {
                    // 50 polls of 100 ms each; the panel being useful at any poll cancels the
                    // shutdown.
                    for (int i = 0; i < 50; i++)
                    {
                        Thread.Sleep(100);
                        if (IsUseful(isUsefulDelegate))
                        {
                            return;
                        }
                    }
                    bool result = WaitHelper.Wait(() => !IsUseful(isUsefulDelegate),
                                                    timeout: 5000,
                                                    breakDelegate: () => !IsUseful(isUsefulDelegate));
                    if (result)
                    {
                        // Only the caller's condition is rechecked here, not the analysis or
                        // scheduler state.
                        if (isUsefulDelegate())
                        {
                            return;
                        }
                        EventsLogger.Info(nameof(CloseAppHelper), "Нет подключенных клиентов, нет анализов и нет планировщика. Срубаем приложение.");
                        StoreManager.StoreSettings(nameof(CloseAppHelper), AggregatorManager.Instance.ActiveAggregator);
                        AggregatorManager.Instance.Disconnect();
                        Environment.Exit(1);
                    }
                }
            });
        }

        private static bool IsUseful(Func<bool> isUseful)
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;

            // With no active aggregator the panel counts as idle, and the caller's condition is
            // not consulted.
            if (aggregator == null)
            {
                return false;
            }

            // A running analysis or a busy scheduler keeps the panel alive regardless of the
            // caller's condition.
            if (aggregator.Engine?.SessionProcessor?.IsAnalysis == true)
            {
                return true;
            }

            if (aggregator.Scheduler != null && aggregator.Scheduler.IsBusy)
            {
                return true;
            }

            return isUseful();
        }
    }
}
