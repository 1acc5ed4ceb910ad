/*
 * Found by installation tools through RunInstaller. Registers PowerMonitor as an automatic service
 * running under LocalSystem.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace PowerMonitor
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

    }
}
