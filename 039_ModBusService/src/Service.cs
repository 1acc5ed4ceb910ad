/*
 * Windows service whose start reads command-line switches and registers a global log kept for 10
 * days. It then gets the ModBus service manager instance. Stopping only writes a log line.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;

using Rennodex.Converter.Logger;
using Rennodex.ModBusWcfServer;

using ModBusService.Helpers;

namespace ModBusService
{
    public class Service : ServiceBase
    {
        private ModBusServiceManager _serviceManager;//Создается при запуске.

        private IContainer components = null;

        public Service()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // When the service control manager passes no start arguments, the process's own
            // command line is used without its first element, the executable path. This way,
            // switches such as /log in the service's command line still count.
            ServiceParams.Args = args.Any() ? args : Environment.GetCommandLineArgs().Skip(1).ToArray();
            EventsLogger.CreateFile = false;
            EventsLogger.AddAuxLogger(new GlobalLogWrapper(10));
            EventsLogger.Info(this, "Служба запущена.");
            // This is kept in a field so the manager is held for the service's lifetime.
            _serviceManager = ModBusServiceManager.Instance;
        }

        protected override void OnStop()
        {
            EventsLogger.Info(this, "Служба остановлена.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
