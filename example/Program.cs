/*
 * Runs one start-then-stop cycle on a named service from the command line, printing the status
 * before, between and after, and echoing each Progress, Complete and Error event to the console.
 * The machine argument defaults to ".", the local computer. The exit code is 0 on success, 1 when
 * a ServiceControllerException is caught and 2 when no service name is given.
 */
namespace PELDEBEX.Library.WindowsService.Example
{
    using System;
    using PELDEBEX.Client.Language;

    public static class Program
    {
        // Starts and stops a service with progress: dotnet run --project example -- SERVICE [MACHINE]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: SERVICE [MACHINE]");
                return 2;
            }

            using (var serviceController = new ServiceController(args[0], args.Length > 1 ? args[1] : ".", new LanguageService()))
            {
                serviceController.Progress += (sender, e) => Console.WriteLine($"Progress {e.Percent}%: {e.Message}");
                serviceController.Complete += (sender, e) => Console.WriteLine("Complete");
                serviceController.Error += (sender, e) => Console.WriteLine($"Error: {e.Message}");

                try
                {
                    Console.WriteLine($"Status: {serviceController.Status}");
                    serviceController.StartWithProgress(TimeSpan.FromSeconds(9));
                    Console.WriteLine($"Status: {serviceController.Status}");
                    serviceController.StopWithProgress(TimeSpan.FromSeconds(9));
                    Console.WriteLine($"Status: {serviceController.Status}");
                    return 0;
                }
                catch (ServiceControllerException ex)
                {
                    Console.WriteLine(ex.Message);
                    // Only ServiceControllerException becomes exit code 1; any other exception
                    // leaves Main unhandled.
                    return 1;
                }
            }
        }

        /// <summary>
        /// Hands every text back unchanged, so messages print without translation.
        /// </summary>
        private sealed class LanguageService : ILanguageService
        {
            public string GetString(string text)
            {
                return text;
            }
        }
    }
}
