using System;
using System.ServiceProcess;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Library.WindowsService
{
    /// <summary>
    /// Both interfaces extend IDisposable, so whoever creates an implementation should dispose it,
    /// for example in a using block.
    /// </summary>
    public interface IServiceController : IDisposable
    {
        event EventHandler<ProgressEventArgs> Progress;
        event EventHandler<EventArgs> Complete;
        event EventHandler<PELDEBEXFailedEventArgs> Error;

        ServiceControllerStatus Status { get; }

        int StartPercent { get; set; }

        int TotalPercent { get; set; }

        void Start();

        void Stop();

        void StartWithProgress(TimeSpan estimateTime);

        void StopWithProgress(TimeSpan estimateTime);
    }

    /// <summary>
    /// Apart from IsLocalService, each member has the same name and signature as a member of
    /// System.ServiceProcess.ServiceController, so it can wrap that class and be replaced in tests.
    /// </summary>
    public interface ISystemServiceController : IDisposable
    {
        ServiceControllerStatus Status { get; }

        bool CanStop { get; }

        string MachineName { get; }

        string ServiceName { get; }

        void Start();

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);

        void Stop();

        void Refresh();

        bool IsLocalService();
    }
}
