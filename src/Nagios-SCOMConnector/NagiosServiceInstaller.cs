/*
 * Lets the .NET install tooling register the service. RunInstaller marks the class for discovery,
 * and the constructor adds a process installer and a service installer that register the service
 * under LocalSystem with automatic start. Install and Uninstall only delegate to the base class,
 * which runs the installers added here.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace NagiosService
{
    [RunInstaller(true)]
    public class NagiosServiceInstaller : Installer
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }


        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        public NagiosServiceInstaller()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalSystem;

            // Automatic start launches the service at boot without a manual start.
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            serviceInstaller.ServiceName = "NagiosConnector";

            serviceInstaller.Description = "Example Nagios OpsMgr Connector";

            serviceInstaller.DisplayName = "Example Nagios Connector";

            // Only installers added to this collection are run by the base Install and Uninstall.
            base.Installers.Add(serviceInstaller);
            base.Installers.Add(processInstaller);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        }
    }
}
