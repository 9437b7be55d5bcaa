/*
 * Runs ServiceController end to end with SERVICES naming one service per test; the stub's state
 * lives for the whole process, so separate names keep one test's start from changing another's
 * status. Each test checks the final Status and, for the progress forms, the logged events.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Xunit;
using static PELDEBEX.Library.WindowsService.Tests.MarkingLanguageService;

namespace PELDEBEX.Library.WindowsService.Tests
{
    // What a caller does, through the public constructor and so through SystemServiceController and the Service Control Manager
    // (the stand-in in stubs/ off Windows, which knows the services named in SERVICES, each under its own name here).
    public class ServiceControllerTests
    {
        private readonly List<string> events = new List<string>();

        public ServiceControllerTests()
        {
            // Set again before each test, so every name is known whatever order the tests run in.
            Environment.SetEnvironmentVariable("SERVICES", "Start,StartWithProgress,Stop,StopWithProgress,Status");
        }

        [Fact]
        public void StartReturnsOnceRunning()
        {
            using var serviceController = this.Create("Start");

            // The stub keeps StartPending for about a second, so reading Running straight after
            // Start shows Start waited for the service to come up.
            serviceController.Start();

            Assert.Equal(ServiceControllerStatus.Running, serviceController.Status);
        }

        [Fact]
        public void StartWithProgressReportsThenCompletes()
        {
            using var serviceController = this.Create("StartWithProgress");

            serviceController.StartWithProgress(TimeSpan.FromSeconds(6));

            // A single Progress 50 against the 6 s estimate, then Complete, means the stub's
            // one-second pending had ended by the first poll.
            Assert.Equal(new[] { $"Progress 50 {Text("Message_StartService", "StartWithProgress")}", "Complete" }, this.events);
            Assert.Equal(ServiceControllerStatus.Running, serviceController.Status);
        }

        [Fact]
        public void StopReturnsOnceStopped()
        {
            using var serviceController = this.Create("Stop");
            // Stub services begin Stopped, so each stop test starts its service first.
            serviceController.Start();

            serviceController.Stop();

            Assert.Equal(ServiceControllerStatus.Stopped, serviceController.Status);
        }

        [Fact]
        public void StopWithProgressReportsThenCompletes()
        {
            using var serviceController = this.Create("StopWithProgress");
            serviceController.Start();

            serviceController.StopWithProgress(TimeSpan.FromSeconds(6));

            Assert.Equal(new[] { $"Progress 50 {Text("Message_StopService", "StopWithProgress")}", "Complete" }, this.events);
            Assert.Equal(ServiceControllerStatus.Stopped, serviceController.Status);
        }

        [Fact]
        public void StatusIsReadFromTheSystem()
        {
            using var serviceController = this.Create("Status");

            // A service never started reads Stopped, the stub's first status.
            Assert.Equal(ServiceControllerStatus.Stopped, serviceController.Status);
        }

        [Fact]
        public void StatusOfAnUnknownServiceThrowsServiceControllerException()
        {
            using var serviceController = this.Create("Missing");

            // Missing is not in SERVICES, so the stub's InvalidOperationException must arrive
            // wrapped.
            var exception = Assert.Throws<ServiceControllerException>(() => serviceController.Status);

            Assert.IsType<InvalidOperationException>(exception.InnerException);
        }

        [Fact]
        public void EmptyServiceControllerControlsNothing()
        {
            // Takes no name or machine; all four calls raise no event, and Status stays Running.
            IServiceController serviceController = new EmptyServiceController();
            EventLog.Record(serviceController, this.events);

            serviceController.Stop();
            serviceController.StopWithProgress(TimeSpan.FromSeconds(3));
            serviceController.Start();
            serviceController.StartWithProgress(TimeSpan.FromSeconds(3));

            Assert.Equal(ServiceControllerStatus.Running, serviceController.Status);
            Assert.Empty(this.events);
        }

        private ServiceController Create(string serviceName)
        {
            var serviceController = new ServiceController(serviceName, ".", new MarkingLanguageService());
            EventLog.Record(serviceController, this.events);
            return serviceController;
        }
    }
}
