/*
 * Runs the Windows service host. Before that, it starts a timer that forces a full garbage
 * collection every 10 seconds.
 */
using System;
using System.ServiceProcess;

using Rennodex.Panel.Common.Primitives.Helpers;

namespace ModBusService
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            // A due time of 0 and a period of 10000 ms run the collection immediately and then
            // every 10 seconds.
            PanelThreadHelper.CreateTimer(() =>
                                              {
                                                  GC.Collect();
                                                  // Objects released by finalizers are only reclaimed
                                                  // by the second Collect.
                                                  GC.WaitForPendingFinalizers();
                                                  GC.Collect();
                                              }).Change(0, 10000);
            var servicesToRun = new ServiceBase[] 
                                              { 
                                                  new Service() 
                                              };
            ServiceBase.Run(servicesToRun);
        }
    }
}
