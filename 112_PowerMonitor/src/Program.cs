/*
 * Entry point run by the service control manager. It sets up logging with an extra log wrapper,
 * then runs PowerService until the service stops.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using System;
using System.ServiceProcess;

namespace PowerMonitor
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            EventsLogger.CreateFile = false;
            EventsLogger.AddAuxLogger(new GlobalLogWrapper(10, Guid.NewGuid().ToString("N")));
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]{
                new PowerService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
