using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Rennodex.Panel4.Launcher
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller panel4LauncherServiceProcessInstaller;
        private ServiceInstaller panel4LauncherServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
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
            this.panel4LauncherServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.panel4LauncherServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // panel4LauncherServiceProcessInstaller
            // 
            this.panel4LauncherServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.panel4LauncherServiceProcessInstaller.Password = null;
            this.panel4LauncherServiceProcessInstaller.Username = null;
            // 
            // panel4LauncherServiceInstaller
            // 
            this.panel4LauncherServiceInstaller.Description = global::Rennodex.Panel4.Launcher.Resources.ProjectInstaller_ServiceName;
            this.panel4LauncherServiceInstaller.DisplayName = global::Rennodex.Panel4.Launcher.Resources.ProjectInstaller_ServiceName;
            this.panel4LauncherServiceInstaller.ServiceName = "Panel4Launcher";
            this.panel4LauncherServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.panel4LauncherServiceInstaller.AfterInstall += new InstallEventHandler(this.panel4LauncherServiceInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.panel4LauncherServiceProcessInstaller,
            this.panel4LauncherServiceInstaller});
        }

        private void panel4LauncherServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
