using System.ServiceProcess;

namespace Rennodex.Panel4.Launcher
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            // The service runs only under the service control manager; started directly,
            // ServiceBase.Run does not run OnStart.
            var ServicesToRun = new ServiceBase[] 
			{ 
				new Panel4LauncherService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
