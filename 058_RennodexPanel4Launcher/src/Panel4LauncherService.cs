/*
 * Windows service that, on start, sends EventsLogger output through a GlobalLogWrapper and starts
 * PanelWatcher. On stop it halts the watcher, which kills the server processes it watches.
 */
using System.ComponentModel;
using System.ServiceProcess;
using Rennodex.Converter.Logger;
using Rennodex.Panel4.Launcher.Helpers;

namespace Rennodex.Panel4.Launcher
{
    public class Panel4LauncherService : ServiceBase
    {
        public Panel4LauncherService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            EventsLogger.CreateFile = false;
            // The 3 is the number of days that GlobalLogWrapper passes to LogManager.Sweep as log
            // retention.
            EventsLogger.AddAuxLogger(new GlobalLogWrapper(3, "Panel4Launcher"));
            PanelWatcher.Start();
            EventsLogger.Info(this, "Служба запущена.");
        }

        protected override void OnStop()
        {
            PanelWatcher.Stop();
            EventsLogger.Info(this, "Служба остановлена.");
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = @"Panel4Launcher";
        }
    }
}
