using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Torrimex.Navsuite.HardwareServiceInterface.Tests
{
    /// <summary>
    /// Runs the stand-in hardware service as a child process, one generation at a time, and each
    /// application in an AppDomain of its own, since HardwareServiceHelper finds its service once
    /// per AppDomain.
    /// </summary>
    public class Harness : MarshalByRefObject, IDisposable
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string LogFile = Path.Combine(Folder, "HardwareService.log");
        private static Process _service;
        private static string _generation;

        /// <summary>
        /// The lines the service printed since the last Use.
        /// </summary>
        public static string[] Calls
        {
            get { return File.ReadAllLines(LogFile); }
        }

        /// <summary>
        /// Runs the service of the generation ("8000i" or "P38"), or none.
        /// </summary>
        public static void Use(string generation)
        {
            string name = generation == "P38" ? "P38 Hardware Service" : "Torrimex Hardware Service";
            if (_service != null && generation != _generation)
            {
                _service.Kill();
                _service.WaitForExit();
                _service = null;
            }
            if (generation != null && _service == null)
            {
                _generation = generation;
                _service = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exec mono HardwareService.exe $0 >> HardwareService.log\" " + generation)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Folder
                });
                for (int tries = 0; tries < 100 && !ServiceController.GetServices().Any(service => service.DisplayName == name && service.Status == ServiceControllerStatus.Running); tries++)
                {
                    Thread.Sleep(100);
                }
            }
            File.WriteAllText(LogFile, "");
        }

        /// <summary>
        /// Starts an application whose configuration names the generation's product.
        /// </summary>
        public static Harness Start(string generation)
        {
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Folder, ConfigurationFile = Path.Combine(Folder, generation + ".config") };
            AppDomain domain = AppDomain.CreateDomain(generation, null, setup);
            return (Harness)domain.CreateInstanceAndUnwrap(typeof(Harness).Assembly.FullName, typeof(Harness).FullName);
        }

        /// <summary>
        /// Runs the job in a new application of the generation, with that generation's service.
        /// </summary>
        public static T On<T>(string generation, Func<T> job)
        {
            Use(generation);
            return Start(generation).Run(job);
        }

        public T Run<T>(Func<T> job)
        {
            return job();
        }

        /// <summary>
        /// Stops the service once the tests are done.
        /// </summary>
        public void Dispose()
        {
            Use(null);
        }
    }
}
