using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SolmeRia
{
    /// <summary>
    /// The Windows service the Installer installs and starts: it runs the hidden SolmeRia window.
    /// </summary>
    public class NotifyStatusService : ServiceBase
    {
        public NotifyStatusService()
        {
            ServiceName = "NotifyStatusService";
        }

        protected override void OnStart(string[] args)
        {
            SolmeRia.Start();
        }

        protected override void OnStop()
        {
            SolmeRia.Stop();
        }

        static void Main()
        {
            ServiceBase.Run(new NotifyStatusService());
        }
    }

    [RunInstaller(true)]
    public class NotifyStatusServiceInstaller : Installer
    {
        public NotifyStatusServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "NotifyStatusService", StartType = ServiceStartMode.Automatic });
        }
    }
}
