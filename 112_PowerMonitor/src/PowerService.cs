/*
 * Windows service host. OnStart creates a PowerServer and exposes it over WCF TCP as "Power" on
 * port 63240. OnStop clears IsActual so the polling loop ends, then closes the host.
 */
using Rennodex.Converter.Logger;
using Rennodex.Wcf;
using System;
using System.ServiceModel;
using System.ServiceProcess;

namespace PowerMonitor
{
    public partial class PowerService : ServiceBase
    {
        private WcfServerTcp<Interfaces.IPowerService, PowerServer> _server;
        private WcfServer<Interfaces.IPowerService, PowerServer> _mexServer;

        public PowerService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            EventsLogger.Info(this, "Сервис запущен.");

            try
            {
                _server = new WcfServerTcp<Interfaces.IPowerService, PowerServer>(new PowerServer(), "Power", 63240);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9101D08C-E564-46B1-AD9D-D9B8E274E158}");
                // Rethrows so the service fails to start instead of running without an endpoint.
                throw;
            }
        }

        protected override void OnStop()
        {
            // _server is null if OnStart failed.
            if (_server != null)
            {
                _server.Service.IsActual = false;
                _server.Close();
            }
            EventsLogger.Info(this, "Сервис остановлен.");
        }

    }
}
