/*
 * Test doubles: a language service that prefixes "~" and builds matching expected texts, an event
 * logger, a thread that records sleeps instead of sleeping, and a system controller driven by a
 * scripted status sequence. The rule tests inject the last two through ServiceController's
 * internal constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using PELDEBEX.Client.Language;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Library.WindowsService.Tests
{
    // Passes each text through with a mark, so that a test sees it came through the language service.
    internal sealed class MarkingLanguageService : ILanguageService
    {
        /// <summary>
        /// Puts the mark before the unformatted resource and only then fills in args, so it matches
        /// text whose resource went through GetString before formatting.
        /// </summary>
        public static string Text(string resourceName, params object[] args)
        {
            return string.Format("~" + StringResources.ResourceManager.GetString(resourceName), args);
        }

        public string GetString(string text)
        {
            return "~" + text;
        }
    }

    internal static class EventLog
    {
        public static void Record(IServiceController serviceController, List<string> events)
        {
            // All three handlers append to the same list, so it keeps the order in which the
            // events fired.
            serviceController.Progress += (sender, e) => events.Add($"Progress {e.Percent} {e.Message}");
            serviceController.Complete += (sender, e) => events.Add("Complete");
            serviceController.Error += (sender, e) => events.Add($"Error {e.Message}");
        }
    }

    internal sealed class FakeThread : IThread
    {
        public List<int> Sleeps { get; } = new List<int>();

        /// <summary>
        /// Never blocks; it only appends the requested milliseconds so a test can check each wait.
        /// </summary>
        public void Sleep(int millisecondsTimeout)
        {
            this.Sleeps.Add(millisecondsTimeout);
        }
    }

    // Its status moves to the next of the given statuses at each Refresh and stays at the last.
    internal sealed class FakeSystemServiceController : ISystemServiceController
    {
        private readonly Queue<ServiceControllerStatus> next;

        public FakeSystemServiceController(string machineName, params ServiceControllerStatus[] statuses)
        {
            this.MachineName = machineName;
            // statuses[0] is the status before any Refresh, so at least one status is required.
            this.Status = statuses[0];
            this.next = new Queue<ServiceControllerStatus>(statuses.Skip(1));
        }

        public ServiceControllerStatus Status { get; private set; }

        public bool CanStop => this.Status == ServiceControllerStatus.Running;

        public string MachineName { get; }

        public string ServiceName => "Demo";

        /// <summary>
        /// When set, Start and Stop throw this very instance, so a test can check it comes back as
        /// InnerException.
        /// </summary>
        public Exception Refusal { get; set; }

        public int Starts { get; private set; }

        public void Start()
        {
            // Counted before the refusal check, so a refused start still counts.
            this.Starts++;
            if (this.Refusal != null)
            {
                throw this.Refusal;
            }
        }

        public void Stop()
        {
            if (this.Refusal != null)
            {
                throw this.Refusal;
            }
        }

        /// <summary>
        /// Neither waits nor refreshes: it passes only when the current status already matches,
        /// otherwise it throws TimeoutException at once.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (this.Status != desiredStatus)
            {
                throw new System.ServiceProcess.TimeoutException("time-out");
            }
        }

        public void Refresh()
        {
            if (this.next.Count > 0)
            {
                this.Status = this.next.Dequeue();
            }
        }

        /// <summary>
        /// Only the literal "." counts as local; any other machine name is treated as remote.
        /// </summary>
        public bool IsLocalService()
        {
            return this.MachineName == ".";
        }

        public void Dispose()
        {
        }
    }
}
