/*
 * Each test scripts the statuses the fake system reports at successive Refresh calls, then checks
 * the calls made on the fake, the recorded sleeps, the logged events and the exception type and
 * message. Expected messages are built with Text, so they also prove each text passed through the
 * language service. Run maps an operation name to one of the four controller calls so one theory
 * covers several.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using Xunit;
using static PELDEBEX.Library.WindowsService.Tests.MarkingLanguageService;

namespace PELDEBEX.Library.WindowsService.Tests
{
    // The rules and error paths of ServiceController, through its internal constructor.
    public class ServiceControllerRuleTests
    {
        /// <summary>
        /// Short aliases for the InlineData arguments, which must be constants.
        /// </summary>
        private const ServiceControllerStatus Stopped = ServiceControllerStatus.Stopped;
        private const ServiceControllerStatus StartPending = ServiceControllerStatus.StartPending;
        private const ServiceControllerStatus StopPending = ServiceControllerStatus.StopPending;
        private const ServiceControllerStatus Running = ServiceControllerStatus.Running;

        /// <summary>
        /// xUnit builds a fresh class instance for each test, so sleeps and events never carry over
        /// between tests.
        /// </summary>
        private readonly FakeThread thread = new FakeThread();
        private readonly List<string> events = new List<string>();

        [Theory]
        [InlineData(Stopped, 1)]
        [InlineData(StopPending, 1)]
        [InlineData(Running, 0)]
        public void StartStartsOnlyAStoppedOrStopPendingService(ServiceControllerStatus status, int starts)
        {
            // Running follows as the next status so the operation can finish; the case checks only
            // whether the system Start was called: once from Stopped or StopPending, never from
            // Running.
            var system = new FakeSystemServiceController(".", status, Running);

            this.Create(system).Start();

            Assert.Equal(starts, system.Starts);
        }

        [Theory]
        [InlineData("Message_StartException", StartPending, Stopped)]
        [InlineData("Message_OverTime", StartPending)]
        public void StartFailsWhenTheServiceStopsAgainOrStaysStartPending(string message, params ServiceControllerStatus[] statuses)
        {
            // Stopped goes first, then the case's statuses: StartPending then Stopped means the
            // service fell back and gives Message_StartException, while StartPending alone stays
            // pending, as the fake keeps its last status, and gives Message_OverTime.
            var system = new FakeSystemServiceController(".", [Stopped, .. statuses]);

            var exception = Assert.Throws<ServiceControllerException>(() => this.Create(system).Start());

            Assert.Equal(Text(message), exception.Message);
        }

        [Theory]
        [InlineData("Message_OverTime", Running, StopPending)]
        [InlineData("Message_StopException", Running, Running)]
        public void StopFailsWhenTheServiceStaysStopPendingOrRunning(string message, params ServiceControllerStatus[] statuses)
        {
            // Running then StopPending never reaches Stopped and gives Message_OverTime; Running
            // twice means the stop had no effect and gives Message_StopException.
            var system = new FakeSystemServiceController(".", statuses);

            var exception = Assert.Throws<ServiceControllerException>(() => this.Create(system).Stop());

            Assert.Equal(Text(message), exception.Message);
        }

        [Fact]
        public void StartWithProgressReportsPercentCappedAt100ThenCompletes()
        {
            var system = new FakeSystemServiceController(".", Stopped, StartPending, StartPending, Running);
            var serviceController = this.Create(system);
            // Each poll sleeps 3000 ms, a third of the 9 s estimate, so the expected percents fit
            // 50 + 33 = 83, then 116 and 150, both shown as 100, with Complete after Running is
            // read.
            serviceController.StartPercent = 50;

            serviceController.StartWithProgress(TimeSpan.FromSeconds(9));

            var message = Text("Message_StartService", "Demo");
            Assert.Equal(new[] { $"Progress 83 {message}", $"Progress 100 {message}", $"Progress 100 {message}", "Complete" }, this.events);
            Assert.Equal(new[] { 3000, 3000, 3000 }, this.thread.Sleeps);
        }

        [Theory]
        [InlineData(".", "Message_StartService", "Message_StartFailed")]
        [InlineData("server01", "Message_StartRemotingService", "Message_StartRemotingFailed")]
        public void StartWithProgressFailsWhenTheServiceFallsBackToStopped(string machineName, string progress, string failed)
        {
            // Stopped straight after the start means it fell back; with a 3 s estimate the single
            // poll already reports 100, and Error carries the exception's own message. Machine "."
            // picks the local texts, any other name the remoting ones.
            var system = new FakeSystemServiceController(machineName, Stopped, Stopped);

            var exception = Assert.Throws<ServiceControllerStartFailedException>(() => this.Create(system).StartWithProgress(TimeSpan.FromSeconds(3)));

            Assert.Equal(Text(failed, "Demo", machineName), exception.Message);
            Assert.Equal(new[] { $"Progress 100 {Text(progress, "Demo", machineName)}", $"Error {exception.Message}" }, this.events);
        }

        [Theory]
        [InlineData(".", "Message_StopService")]
        [InlineData("server01", "Message_StopRemotingService")]
        public void StopWithProgressReportsUntilStoppedThenCompletes(string machineName, string progress)
        {
            // The expected 25 and 50 fit 3000 ms polls against a 12000 ms estimate, ending when
            // Stopped is read.
            var system = new FakeSystemServiceController(machineName, Running, StopPending, Stopped);

            this.Create(system).StopWithProgress(TimeSpan.FromSeconds(12));

            var message = Text(progress, "Demo", machineName);
            Assert.Equal(new[] { $"Progress 25 {message}", $"Progress 50 {message}", "Complete" }, this.events);
        }

        [Theory]
        [InlineData("StartWithProgress")]
        [InlineData("StopWithProgress")]
        public void ProgressFormsTimeOutAfter100Polls(string operation)
        {
            var start = operation == "StartWithProgress";
            // Only one status follows the first, so the pending state never ends; the test expects
            // exactly 100 sleeps before Message_OverTime, only the start form raising
            // ServiceControllerStartFailedException, and Error as the last event.
            var system = new FakeSystemServiceController(".", start ? Stopped : Running, start ? StartPending : StopPending);

            var exception = Assert.ThrowsAny<ServiceControllerException>(() => Run(this.Create(system), operation, TimeSpan.FromSeconds(300)));

            Assert.Equal(start, exception is ServiceControllerStartFailedException);
            Assert.Equal(Text("Message_OverTime"), exception.Message);
            Assert.Equal(100, this.thread.Sleeps.Count);
            Assert.Equal($"Error {exception.Message}", this.events[^1]);
        }

        [Theory]
        [InlineData("StartWithProgress")]
        [InlineData("StopWithProgress")]
        public void ProgressFormsRefuseAnEstimateUnder1Millisecond(string operation)
        {
            var system = new FakeSystemServiceController(".", operation == "StartWithProgress" ? Stopped : Running);

            // 5000 ticks is 0.5 ms, under 1 ms; StartsWith allows text that
            // ArgumentOutOfRangeException can append, and Starts of 0 shows the check comes before
            // any start.
            var exception = Assert.Throws<ArgumentOutOfRangeException>(() => Run(this.Create(system), operation, TimeSpan.FromTicks(5000)));

            Assert.StartsWith(Text("Message_EstimateTime_OutOfRange"), exception.Message);
            Assert.Equal(0, system.Starts);
        }

        [Theory]
        [InlineData("Start", typeof(Win32Exception))]
        [InlineData("Start", typeof(InvalidOperationException))]
        [InlineData("Stop", typeof(Win32Exception))]
        [InlineData("Stop", typeof(InvalidOperationException))]
        [InlineData("StartWithProgress", typeof(Win32Exception))]
        [InlineData("StartWithProgress", typeof(InvalidOperationException))]
        [InlineData("StopWithProgress", typeof(Win32Exception))]
        [InlineData("StopWithProgress", typeof(InvalidOperationException))]
        public void TheSystemsRefusalIsWrappedInServiceControllerException(string operation, Type refusalType)
        {
            // Both exception types have a constructor taking a message, so each refusal's Message
            // is "refused".
            var refusal = (Exception)Activator.CreateInstance(refusalType, "refused");
            var system = new FakeSystemServiceController(".", operation.StartsWith("Start") ? Stopped : Running) { Refusal = refusal };

            var exception = Assert.ThrowsAny<ServiceControllerException>(() => Run(this.Create(system), operation, TimeSpan.FromSeconds(3)));

            // The plain forms keep the refusal's message, while the progress forms wrap it in
            // their own resource text and raise exactly one event, Error.
            Assert.Same(refusal, exception.InnerException);
            Assert.Equal(operation == "StartWithProgress", exception is ServiceControllerStartFailedException);
            if (operation.EndsWith("WithProgress"))
            {
                var message = Text(operation.StartsWith("Start") ? "Message_StartExceptionWithMessage" : "Message_StopExceptionWithMessage", "refused");
                Assert.Equal(message, exception.Message);
                Assert.Equal(new[] { $"Error {message}" }, this.events);
            }
            else
            {
                Assert.Equal("refused", exception.Message);
            }
        }

        private static void Run(IServiceController serviceController, string operation, TimeSpan estimateTime)
        {
            // Any name other than the first three runs StopWithProgress; estimateTime is used only
            // by the progress forms.
            switch (operation)
            {
                case "Start":
                    serviceController.Start();
                    break;
                case "Stop":
                    serviceController.Stop();
                    break;
                case "StartWithProgress":
                    serviceController.StartWithProgress(estimateTime);
                    break;
                default:
                    serviceController.StopWithProgress(estimateTime);
                    break;
            }
        }

        private ServiceController Create(FakeSystemServiceController system)
        {
            // Every event of the new controller is logged into this test's list.
            var serviceController = new ServiceController(system, this.thread, new MarkingLanguageService());
            EventLog.Record(serviceController, this.events);
            return serviceController;
        }
    }
}
