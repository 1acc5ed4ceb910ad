using System;
using System.Configuration;
using System.ServiceModel;

namespace Rennodex.Wcf
{
    /// <summary>
    /// Hosts one service object (InstanceContextMode.Single) for its contract on net.tcp, at
    /// net.tcp://host:port/name; the host is open from construction until Close. Without transport
    /// security, so that Mono's WCF serves it too, duplex contracts included.
    /// </summary>
    public class WcfServer<TContract, TService> where TService : class, TContract
    {
        private readonly ServiceHost _host;

        /// <summary>
        /// The port is the application setting "name.Port" (appSettings of the program's .config).
        /// </summary>
        public WcfServer(TService service, string name) : this(service, name, SettingsPort(name))
        {
        }

        protected WcfServer(TService service, string name, int port)
        {
            Service = service;
            var binding = new NetTcpBinding(SecurityMode.None);
            _host = new ServiceHost(service);
            _host.AddServiceEndpoint(typeof(TContract), binding, new Uri($"net.tcp://localhost:{port}/{name}"));
            _host.Open();
        }

        public TService Service { get; }

        public void Close()
        {
            try
            {
                _host.Close();
            }
            catch (CommunicationException)
            {
                _host.Abort();
            }
            catch (TimeoutException)
            {
                _host.Abort();
            }
        }

        private static int SettingsPort(string name)
        {
            var value = ConfigurationManager.AppSettings[name + ".Port"];
            if (!int.TryParse(value, out var port))
                throw new ConfigurationErrorsException($"The application setting {name}.Port gives no port for the WCF service {name}.");
            return port;
        }
    }

    /// <summary>
    /// A <see cref="WcfServer{TContract,TService}"/> on the port given.
    /// </summary>
    public class WcfServerTcp<TContract, TService> : WcfServer<TContract, TService> where TService : class, TContract
    {
        public WcfServerTcp(TService service, string name, int port) : base(service, name, port)
        {
        }
    }
}
