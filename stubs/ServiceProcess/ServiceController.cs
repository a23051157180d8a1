// Stand-in for the Windows service control manager (System.ServiceProcess), which Mono lacks on
// Linux. A service started through ServiceBase.Run leaves its entry, the remoting URL of its
// control object, in a folder under the temp path: it is installed from then on, and Running while
// that object answers under its own name.
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "ServiceControl");
        private readonly string _url;

        private ServiceController(string entry)
        {
            DisplayName = Path.GetFileName(entry);
            _url = File.ReadAllText(entry);
            Status = ReadStatus();
        }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Read when the services are listed, and kept until Refresh or WaitForStatus reads it again.
        /// </summary>
        public ServiceControllerStatus Status { get; private set; }

        public void Refresh()
        {
            Status = ReadStatus();
        }

        public static ServiceController[] GetServices()
        {
            Directory.CreateDirectory(Folder);
            return Directory.GetFiles(Folder).Select(entry => new ServiceController(entry)).ToArray();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while ((Status = ReadStatus()) != desiredStatus)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns once the service has handled the command.
        /// </summary>
        public void ExecuteCommand(int command)
        {
            Service.ExecuteCommand(command);
        }

        private ServiceBase Service
        {
            get { return (ServiceBase)Activator.GetObject(typeof(ServiceBase), _url); }
        }

        private ServiceControllerStatus ReadStatus()
        {
            try
            {
                return Service.ServiceName == DisplayName ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
            catch (RemotingException)
            {
                return ServiceControllerStatus.Stopped;
            }
        }
    }

    /// <summary>
    /// A service of this stand-in: its process registers a server channel, then calls Run.
    /// </summary>
    public class ServiceBase : MarshalByRefObject
    {
        public string ServiceName { get; set; }

        protected virtual void OnCustomCommand(int command)
        {
        }

        internal void ExecuteCommand(int command)
        {
            OnCustomCommand(command);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Publishes the service's control object, leaves its entry and runs until the process is
        /// killed.
        /// </summary>
        public static void Run(ServiceBase service)
        {
            RemotingServices.Marshal(service, "ServiceControl.rem");
            IChannelReceiver channel = ChannelServices.RegisteredChannels.OfType<IChannelReceiver>().First();
            Directory.CreateDirectory(ServiceController.Folder);
            File.WriteAllText(Path.Combine(ServiceController.Folder, service.ServiceName), channel.GetUrlsForUri("ServiceControl.rem")[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
