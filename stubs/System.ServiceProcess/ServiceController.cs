// A plain stand-in for Windows' Service Control Manager, built in place of the System.ServiceProcess.ServiceController
// package where the library is not built on Windows. It knows the services named in the environment variable SERVICES
// (comma-separated), each Stopped until started; their state is shared by every instance in the process, whatever the
// machine name. A start or a stop stays pending for about a second.
namespace System.ServiceProcess
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private static readonly TimeSpan PendingTime = TimeSpan.FromSeconds(1);

        private static readonly Dictionary<string, (ServiceControllerStatus Status, DateTime Since)> Services =
            new Dictionary<string, (ServiceControllerStatus Status, DateTime Since)>(StringComparer.OrdinalIgnoreCase);

        private ServiceControllerStatus? status;

        public ServiceController(string name) : this(name, ".")
        {
        }

        /// <summary>
        /// Takes any name and machine name as given, where the public class throws
        /// ArgumentException for an invalid service name or machine name.
        /// </summary>
        public ServiceController(string name, string machineName)
        {
            this.ServiceName = name;
            this.MachineName = machineName;
        }

        public string ServiceName { get; }

        public string MachineName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                this.status ??= this.Read();
                return this.status.Value;
            }
        }

        /// <summary>
        /// True for every Running service in this stub; the public class asks whether the running
        /// service accepts a stop control, so it can be false for a Running service.
        /// </summary>
        public bool CanStop => this.Status == ServiceControllerStatus.Running;

        public void Start()
        {
            this.Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.StartPending, "start");
        }

        public void Stop()
        {
            this.Change(ServiceControllerStatus.Running, ServiceControllerStatus.StopPending, "stop");
        }

        public void Refresh()
        {
            this.status = null;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                this.Refresh();
                if (this.Status == desiredStatus)
                {
                    return;
                }

                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException($"Service {this.ServiceName} did not reach {desiredStatus} in {timeout}.");
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Has nothing to release here; the public class closes its open service handle.
        /// </summary>
        public void Dispose()
        {
        }

        private ServiceControllerStatus Read()
        {
            lock (Services)
            {
                if (!Services.TryGetValue(this.ServiceName, out var service))
                {
                    var known = (Environment.GetEnvironmentVariable("SERVICES") ?? string.Empty).Split(',', StringSplitOptions.TrimEntries);
                    if (!known.Contains(this.ServiceName, StringComparer.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException($"Service {this.ServiceName} was not found on computer '{this.MachineName}'.");
                    }

                    service = (ServiceControllerStatus.Stopped, DateTime.UtcNow);
                }

                if (service.Status is ServiceControllerStatus.StartPending or ServiceControllerStatus.StopPending && DateTime.UtcNow - service.Since >= PendingTime)
                {
                    service = (service.Status == ServiceControllerStatus.StartPending ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped, DateTime.UtcNow);
                }

                Services[this.ServiceName] = service;
                return service.Status;
            }
        }

        private void Change(ServiceControllerStatus from, ServiceControllerStatus to, string action)
        {
            lock (Services)
            {
                if (this.Read() != from)
                {
                    throw new InvalidOperationException($"Cannot {action} service {this.ServiceName} on computer '{this.MachineName}'.");
                }

                Services[this.ServiceName] = (to, DateTime.UtcNow);
            }
        }
    }
}
