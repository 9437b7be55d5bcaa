/*
 * Thin adapter that forwards status, names, start, stop, waits and refresh to one
 * System.ServiceProcess.ServiceController, and decides whether the target machine is the local
 * one.
 */
namespace PELDEBEX.Library.WindowsService
{
    using System;
    using System.ServiceProcess;

    internal class SystemServiceController : ISystemServiceController, IDisposable
    {
        private readonly System.ServiceProcess.ServiceController serviceController;

        /// <summary>
        /// Without a machine name the platform controller targets the local computer.
        /// </summary>
        public SystemServiceController(string serviceName)
        {
            this.serviceController = new System.ServiceProcess.ServiceController(serviceName);
        }

        public SystemServiceController(string serviceName, string machineName)
        {
            this.serviceController = new System.ServiceProcess.ServiceController(serviceName, machineName);
        }

        public void Dispose()
        {
            this.serviceController.Dispose();
        }

        /// <summary>
        /// The platform controller caches this value until Refresh is called.
        /// </summary>
        public System.ServiceProcess.ServiceControllerStatus Status => this.serviceController.Status;

        public bool CanStop => this.serviceController.CanStop;

        public string MachineName => this.serviceController.MachineName;

        public string ServiceName => this.serviceController.ServiceName;

        public void Start()
        {
            this.serviceController.Start();
        }

        public void WaitForStatus(System.ServiceProcess.ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            this.serviceController.WaitForStatus(desiredStatus, timeout);
        }

        public void Stop()
        {
            this.serviceController.Stop();
        }

        public void Refresh()
        {
            this.serviceController.Refresh();
        }

        /// <summary>
        /// Local when the machine name is "." or equals this computer's name; the == comparison is
        /// case-sensitive, so the case must match exactly.
        /// </summary>
        public bool IsLocalService()
        {
            return this.serviceController.MachineName == "." ||
                   this.serviceController.MachineName == Environment.MachineName;
        }
    }
}
