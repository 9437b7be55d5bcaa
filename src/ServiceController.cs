/*
 * Starts and stops one Windows service through a wrapped controller, either with a plain blocking
 * wait or by polling every 3 seconds while raising Progress, Complete and Error events. Start and
 * Stop wait for the target status and turn platform failures into ServiceControllerException.
 * StartWithProgress and StopWithProgress sleep through the injected thread, refresh the status,
 * and map elapsed polls into a percentage window set by StartPercent and TotalPercent. Each
 * polling path gives up after 100 rounds, about 300 seconds. Every user-facing message comes from
 * the language service, and disposing this object disposes the wrapped controller.
 */
namespace PELDEBEX.Library.WindowsService
{
    using System;
    using System.ComponentModel;
    using System.ServiceProcess;
    using PELDEBEX.Client.Language;
    using PELDEBEX.Utils.Common;
    using TimeoutException = System.ServiceProcess.TimeoutException;

    public sealed class ServiceController : IServiceController, IDisposable
    {
        /// <summary>
        /// Supplies every message by resource key; the local and remote format strings take the
        /// service name, and the remote ones also the machine name.
        /// </summary>
        private readonly ILanguageService languageService;

        private readonly ISystemServiceController serviceController;
        /// <summary>
        /// Used only for the 3000 ms sleeps between polls in the progress methods.
        /// </summary>
        private readonly IThread thread;
        /// <summary>
        /// Backing delegates for the three events; the accessors swap them atomically and the On
        /// methods read each one once per raise.
        /// </summary>
        private EventHandler<ProgressEventArgs> progress;
        private EventHandler<EventArgs> complete;
        private EventHandler<PELDEBEXFailedEventArgs> error;
        /// <summary>
        /// Together these form the progress window: each reported percent is startPercent plus the
        /// elapsed share of totalPercent.
        /// </summary>
        private int startPercent;
        private int totalPercent;

        /// <summary>
        /// Builds a real controller for the named service on the named machine and a real sleeper;
        /// the window defaults to the full 0 to 100 range.
        /// </summary>
        public ServiceController(string serviceName, string machineName, ILanguageService languageService)
        {
            this.languageService = languageService;
            this.serviceController = new SystemServiceController(serviceName, machineName);
            this.thread = new ThreadSystem();
            this.StartPercent = 0;
            this.TotalPercent = 100;
        }

        /// <summary>
        /// Takes the wrapped controller and the sleeper from the caller instead of building them,
        /// with the same default window.
        /// </summary>
        internal ServiceController(ISystemServiceController serviceController, IThread thread, ILanguageService languageService)
        {
            this.serviceController = serviceController;
            this.languageService = languageService;
            this.thread = thread;
            this.StartPercent = 0;
            this.TotalPercent = 100;
        }

        public event EventHandler<ProgressEventArgs> Progress
        {
            // Lock-free subscribe: combine onto the value just read and publish it only if the
            // field still holds that value; if another thread changed it in between, retry with
            // the newer list so no subscription is lost.
            add
            {
                var current = this.progress;
                EventHandler<ProgressEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<ProgressEventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.progress, combined, original);
                }
                while (current != original);
            }
            // Same retry loop for removal; Delegate.Remove drops the last matching entry and
            // leaves the list unchanged if the handler was never added.
            remove
            {
                var current = this.progress;
                EventHandler<ProgressEventArgs> original;
                do
                {
                    original = current;
                    var remaining = (EventHandler<ProgressEventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.progress, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Same lock-free subscribe and unsubscribe pattern as Progress.
        /// </summary>
        public event EventHandler<EventArgs> Complete
        {
            add
            {
                var current = this.complete;
                EventHandler<EventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<EventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.complete, combined, original);
                }
                while (current != original);
            }
            remove
            {
                var current = this.complete;
                EventHandler<EventArgs> original;
                do
                {
                    original = current;
                    var remaining = (EventHandler<EventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.complete, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Same lock-free subscribe and unsubscribe pattern as Progress.
        /// </summary>
        public event EventHandler<PELDEBEXFailedEventArgs> Error
        {
            add
            {
                var current = this.error;
                EventHandler<PELDEBEXFailedEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<PELDEBEXFailedEventArgs>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.error, combined, original);
                }
                while (current != original);
            }
            remove
            {
                var current = this.error;
                EventHandler<PELDEBEXFailedEventArgs> original;
                do
                {
                    original = current;
                    var remaining = (EventHandler<PELDEBEXFailedEventArgs>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.error, remaining, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Acts only when the service is Stopped or StopPending; a service that is running,
        /// starting or paused is left alone and the call returns at once.
        /// </summary>
        public void Start()
        {
            if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped || this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
            {
                try
                {
                    // 啟動
                    this.serviceController.Start();

                    // 逾時 300+ 秒
                    for (var i = 0; i < 100; i++)
                    {
                        // Each round waits at most 3 seconds; WaitForStatus throws
                        // TimeoutException when that passes, and it is swallowed so the round can
                        // check for a stop and count towards the 100-round limit.
                        try
                        {
                            this.serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(3000));
                        }
                        catch (TimeoutException)
                        {
                        }

                        // The platform controller caches Status until Refresh, so without this the
                        // checks below would see stale values.
                        this.serviceController.Refresh();

                        // Dropping back to Stopped during the wait means the start did not hold,
                        // so it fails at once instead of waiting out the remaining rounds.
                        if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                        {
                            throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_StartException));
                        }
                        else if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                        {
                            break;
                        }
                    }

                    // After all 100 rounds a service still in StartPending is reported as over
                    // time; any status other than StartPending or Stopped ends the call without an
                    // error.
                    this.serviceController.Refresh();

                    if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.StartPending)
                    {
                        throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_OverTime));
                    }
                    else if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_StartException));
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Platform errors from Start, Refresh or Status are rewrapped with their own
                    // message; the ServiceControllerException thrown above is neither type, so it
                    // passes through unchanged.
                    throw new ServiceControllerException(ex.Message, ex);
                }
                catch (System.InvalidOperationException ex)
                {
                    throw new ServiceControllerException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Progress variant of Start: raises Error before each failure it throws, Progress once per
        /// 3-second poll, and Complete once the service reaches Running.
        /// </summary>
        public void StartWithProgress(TimeSpan estimateTime)
        {
            // estimateTime becomes the divisor in the percent formula, so zero and negative spans
            // are rejected before the service is touched.
            if (estimateTime < System.TimeSpan.FromMilliseconds(1))
            {
                throw new System.ArgumentOutOfRangeException("estimateTime", estimateTime.TotalMilliseconds, this.languageService.GetString(StringResources.Message_EstimateTime_OutOfRange));
            }

            // As with Start, any status other than Stopped or StopPending skips everything, so no
            // event is raised at all.
            if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped || this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
            {
                try
                {
                    // 啟動
                    this.serviceController.Start();

                    // 逾時 300+ 秒
                    var i = 0;
                    do
                    {
                        string message;

                        // The limit is checked at the top, so 100 sleeps of 3 s (300 s) run before
                        // over-time; Error is raised first so subscribers learn of it as well as
                        // the caller.
                        if (i >= 100)
                        {
                            var receivedMessage = this.languageService.GetString(StringResources.Message_OverTime);                            
                            this.OnError(new PELDEBEXFailedEventArgs(receivedMessage));
                            throw new ServiceControllerStartFailedException(receivedMessage);
                        }

                        // Sleeping before the first status check gives the service 3 seconds after
                        // Start, and every Progress event marks one completed poll.
                        this.thread.Sleep(3000);
                        i++;

                        // A local target names only the service; a remote one also names the
                        // machine.
                        if (this.serviceController.IsLocalService())
                        {
                            message = string.Format(this.languageService.GetString(StringResources.Message_StartService), this.serviceController.ServiceName);
                        }
                        else
                        {
                            message = string.Format(this.languageService.GetString(StringResources.Message_StartRemotingService), this.serviceController.ServiceName, this.serviceController.MachineName);
                        }

                        // Integer math; e.g. StartPercent 0, TotalPercent 100, estimate 30000 ms
                        // gives 1*3000*100/30000 = 10 after the first poll, and StartPercent 50,
                        // TotalPercent 50, estimate 60000 ms gives 50 + 4*3000*50/60000 = 60 after
                        // the fourth.
                        var percent = this.StartPercent + (i * 3000 * this.TotalPercent / (int)(estimateTime.TotalMilliseconds));
                        // Polls that run past the estimate would exceed 100, so the value is
                        // clamped there.
                        percent = percent > 100 ? 100 : percent;

                        // 進度事件
                        this.OnProgress(new ProgressEventArgs(message, percent));

                        // Progress for this poll goes out before the refresh, so the last report
                        // may show less than 100 even when Complete follows.
                        this.serviceController.Refresh();

                        // Unlike Start, a stop here fails on the first poll that sees it, with a
                        // message naming the service and, if remote, the machine.
                        if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                        {
                            if (this.serviceController.IsLocalService())
                            {
                                message = string.Format(this.languageService.GetString(StringResources.Message_StartFailed), this.serviceController.ServiceName);
                            }
                            else
                            {
                                message = string.Format(this.languageService.GetString(StringResources.Message_StartRemotingFailed), this.serviceController.ServiceName, this.serviceController.MachineName);
                            }

                            this.OnError(new PELDEBEXFailedEventArgs(message));
                            throw new ServiceControllerStartFailedException(message);
                        }
                    }
                    while (this.serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Running);

                    // The loop exits only on Running, so this guard holds whenever control gets
                    // here.
                    if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        this.OnComplete();
                    }
                }
                catch (Win32Exception ex)
                {
                    // The platform message is folded into a localized one, sent through Error,
                    // then thrown as a start failure; the failures thrown inside the loop are not
                    // caught here, so Error fires only once per failure.
                    var errorMessage = string.Format(this.languageService.GetString(StringResources.Message_StartExceptionWithMessage), ex.Message);
                    this.OnError(new PELDEBEXFailedEventArgs(errorMessage));
                    throw new ServiceControllerStartFailedException(errorMessage, ex);
                }
                catch (System.InvalidOperationException ex)
                {
                    var errorMessage = string.Format(this.languageService.GetString(StringResources.Message_StartExceptionWithMessage), ex.Message);
                    this.OnError(new PELDEBEXFailedEventArgs(errorMessage));
                    throw new ServiceControllerStartFailedException(errorMessage, ex);
                }
            }
        }

        /// <summary>
        /// Acts only when the service reports CanStop; otherwise nothing is done and no error is
        /// raised.
        /// </summary>
        public void Stop()
        {
            if (this.serviceController.CanStop)
            {
                try
                {
                    // 停止  
                    this.serviceController.Stop();

                    // Timeout 5 分鐘 (300000 ms)
                    var serviceTimeout = TimeSpan.FromMilliseconds(300000);
                    // A single wait of up to 5 minutes; the timeout is swallowed and the refreshed
                    // status below decides the outcome.
                    try
                    {
                        this.serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, serviceTimeout);
                    }
                    catch (TimeoutException)
                    {
                    }

                    this.serviceController.Refresh();

                    // Still StopPending means the wait ran out; Running means the stop did not
                    // take; any other status counts as success.
                    if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
                    {
                        throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_OverTime));
                    }
                    else if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_StopException));
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Platform errors are rewrapped with their own message, as in Start.
                    throw new ServiceControllerException(ex.Message, ex);
                }
                catch (System.InvalidOperationException ex)
                {
                    throw new ServiceControllerException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Progress variant of Stop: unlike Start it does not check a precondition first, and it
        /// raises Complete even when the service was already stopped.
        /// </summary>
        public void StopWithProgress(TimeSpan estimateTime)
        {
            // Truncates to whole milliseconds before comparing, so any span under 1 ms, and every
            // negative one, is rejected since the formula divides by that integer.
            if ((int)estimateTime.TotalMilliseconds < 1)
            {
                throw new System.ArgumentOutOfRangeException("estimateTime", estimateTime.TotalMilliseconds, this.languageService.GetString(StringResources.Message_EstimateTime_OutOfRange));
            }

            try
            {
                // An already stopped service skips Stop and the polling and goes straight to
                // Complete.
                if (this.serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    // 停止  
                    this.serviceController.Stop();

                    var i = 0;
                    do
                    {                        
                        // Same 100-poll limit as the start path, but it throws the base
                        // ServiceControllerException.
                        if (i >= 100)
                        {
                            this.OnError(new PELDEBEXFailedEventArgs(this.languageService.GetString(StringResources.Message_OverTime)));
                            throw new ServiceControllerException(this.languageService.GetString(StringResources.Message_OverTime));
                        }

                        this.thread.Sleep(3000);
                        i++;

                        string message;
                        if (this.serviceController.IsLocalService())
                        {
                            message = string.Format(this.languageService.GetString(StringResources.Message_StopService), this.serviceController.ServiceName);
                        }
                        else
                        {
                            message = string.Format(this.languageService.GetString(StringResources.Message_StopRemotingService), this.serviceController.ServiceName, this.serviceController.MachineName);
                        }

                        // Same window formula as StartWithProgress; e.g. StartPercent 0,
                        // TotalPercent 100, estimate 15000 ms reports 20, 40, 60, 80, 100, then
                        // stays clamped at 100.
                        var percent = this.StartPercent + (i * 3000 * this.TotalPercent / (int)(estimateTime.TotalMilliseconds));
                        percent = percent > 100 ? 100 : percent;

                        // 進度事件
                        this.OnProgress(new ProgressEventArgs(message, percent));

                        // Refresh before the loop condition reads Status; the loop ends only on
                        // Stopped and has no other failure branch, so any other status keeps
                        // polling until the limit.
                        this.serviceController.Refresh();
                    }
                    while (this.serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Stopped);
                }

                // Reached either after the loop or for a service that was already stopped.
                if (this.serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    this.OnComplete();
                }
            }
            catch (Win32Exception ex)
            {
                // Platform message folded into a localized one, sent through Error, then thrown.
                var errorMessage = string.Format(this.languageService.GetString(StringResources.Message_StopExceptionWithMessage), ex.Message);
                this.OnError(new PELDEBEXFailedEventArgs(errorMessage));
                throw new ServiceControllerException(errorMessage, ex);
            }
            catch (System.InvalidOperationException ex)
            {
                var errorMessage = string.Format(this.languageService.GetString(StringResources.Message_StopExceptionWithMessage), ex.Message);
                this.OnError(new PELDEBEXFailedEventArgs(errorMessage));
                throw new ServiceControllerException(errorMessage, ex);
            }
        }

        /// <summary>
        /// Reads the live status through the wrapper and rewraps the three platform exception types
        /// into ServiceControllerException with their own message.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    return this.serviceController.Status;
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    throw new ServiceControllerException(ex.Message, ex);
                }
                catch (System.InvalidOperationException ex)
                {
                    throw new ServiceControllerException(ex.Message, ex);
                }
                catch (System.ArgumentException ex)
                {
                    throw new ServiceControllerException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Offset added to every reported percent.
        /// </summary>
        public int StartPercent
        {
            get
            {
                return this.startPercent;
            }

            set
            {
                this.startPercent = value;
            }
        }

        /// <summary>
        /// Share of the range that a run lasting exactly estimateTime fills; e.g. 40 with
        /// StartPercent 60 moves progress from 60 to 100.
        /// </summary>
        public int TotalPercent
        {
            get { return this.totalPercent; }

            set { this.totalPercent = value; }
        }

        /// <summary>
        /// Finalization is suppressed first because Dispose(true) releases everything the finalizer
        /// would.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        
        /// <summary>
        /// Runs Dispose(false), which leaves the wrapped controller alone.
        /// </summary>
        ~ServiceController()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Locking on this serializes concurrent Dispose calls; only the explicit path disposes the
        /// wrapped controller.
        /// </summary>
        private void Dispose(bool disposeManagedResources)
        {
            lock (this)
            {
                if (disposeManagedResources)
                {
                    this.serviceController?.Dispose();
                }
            }
        }

        /// <summary>
        /// The null-conditional reads the field once, so a handler removed on another thread
        /// between check and call cannot cause a null reference.
        /// </summary>
        private void OnProgress(ProgressEventArgs eventArgs)
        {
            this.progress?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Complete carries no data, so the shared empty EventArgs instance is sent.
        /// </summary>
        private void OnComplete()
        {
            this.complete?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Called before every failure exception in the progress methods so subscribers see the
        /// same message the caller will get.
        /// </summary>
        private void OnError(PELDEBEXFailedEventArgs eventArgs)
        {
            this.error?.Invoke(this, eventArgs);
        }
    }
}
