/*
 * Finds the installed Windows hardware service for the configured product, then lazily builds
 * process-wide remoting proxies to the controllers that service publishes over IPC. Each getter
 * first checks that the service is running. It then takes one shared lock and, if its proxy is
 * still null, calls RefreshRemotingInterfaces, which asks the service to remarshal and connects
 * every empty proxy field. Proxies that fail to connect stay null, so the next access retries.
 * Custom commands reach the service only while it is running or about to run.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceProcess;
using Torrimex.Cip.RemotingInterfaces;
using Torrimex.Navsuite.Common;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Navsuite.HardwareServiceInterface
{
    /// <summary>
    /// Defines the different requests that can be sent to the Hardware Service 
    /// using Windows Service custom commands
    /// </summary>
    public enum HardwareServiceControlCommands
    {
        /// <summary>
        /// Unmarshals the public interfaces from the Remoting environment so 
        /// that they can no longer be accessed by external procdeses
        /// </summary>
        UnmarshalControllers = 128,

        /// <summary>
        /// Marshals the public interfaces into the Remoting environment so 
        /// that they can be accessed by external processes
        /// </summary>
        MarshalControllers = 129,

        /// <summary>
        /// Completely refreshes all public interfaces in a two step process 
        /// (i.e. Unmarshal, Marshal)
        /// </summary>
        RemarshalControllers = 130
    }

    public class HardwareServiceHelper
    {
        /// <summary>
        /// This stays null when no installed service matched in the static constructor. Every path
        /// that talks to the service tests for that first, either directly or through
        /// HardwareServiceRunning.
        /// </summary>
        private static ServiceController _HardwareServiceController;
        private static CipProxy _cipController;
        private static ControllerProxy _nmeaController;
        private static ControllerProxy _ncsController;
        private static ControllerProxy _osdController;
        /// <summary>
        /// Guards the lazy creation of all four proxy fields. A single lock covers them because one
        /// refresh fills every empty field at once.
        /// </summary>
        private static object _threadLock;

        static HardwareServiceHelper()
        {
            _threadLock = new object();

            // The first service whose display name contains the product's service name is taken.
            // The product test runs inside the loop, so a product code other than the two handled
            // leaves the controller null.
            ServiceController[] serviceControllers = ServiceController.GetServices();
            foreach (ServiceController controller in serviceControllers)
            {
                if (AppSettingsHelper.Product == Common.ProductCode.P38BB4000
                    && controller.DisplayName.Contains("P38 Hardware Service"))
                {
                    _HardwareServiceController = controller;
                    break;
                }

                if (AppSettingsHelper.Product == Common.ProductCode.Navsuite8000i
                    && controller.DisplayName.Contains("Torrimex Hardware Service"))
                {
                    _HardwareServiceController = controller;
                    break;
                }
            }
        }

        public static ServiceController HardwareServiceController
        {
            get { return _HardwareServiceController; }
        }

        public static bool HardwareServiceRunning
        {
            // The ServiceController caches its status until Refresh, so it is refreshed on each read.
            get { _HardwareServiceController?.Refresh();
                // A null controller counts as not running, and so does any status other than
                // Running, including StartPending.
                return (_HardwareServiceController != null
                && _HardwareServiceController.Status == ServiceControllerStatus.Running); }
        }

        public static CipProxy CipController
        {
            get
            {
                // The running check happens outside the lock, so a stopped service needs no
                // locking and yields null without any attempt to connect.
                if (HardwareServiceRunning == false)
                {
                    return null;
                }

                lock (_threadLock)
                {
                    // A null proxy triggers a full refresh, which also fills any other empty proxy
                    // fields. If the connection fails, the result is still null.
                    if (_cipController == null)
                    {
                        RefreshRemotingInterfaces();
                    }
                    return _cipController;
                }
            }
        }

        /// <summary>
        /// Starts the VNIB services offered by the hardware service (NMEA, NCS)
        /// </summary>
        public static void StartVnibServices()
        {
            if (HardwareServiceRunning == false)
            {
                return;
            }

            // Each service is touched only when its setting asks for it. The two blocks have
            // separate try blocks, so an NMEA failure does not prevent the NCS start, and errors
            // are published rather than thrown.
            if (AppSettingsHelper.RunNmeaIfMaster == true)
            {
                try
                {
                    // Reading this property may create the proxy and send a remarshal command to
                    // the service.
                    ControllerProxy controller = NMEAController;
                    if (controller != null && controller.IsRunning == false)
                    {
                        controller.Start();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }
            }

            if (AppSettingsHelper.RunNcsIfMaster == true)
            {
                try
                {
                    ControllerProxy controller = NCSController;
                    if (controller != null && controller.IsRunning == false)
                    {
                        controller.Start();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }
            }
        }

        /// <summary>
        /// Stops the VNIB services offered by the hardware service (NMEA, NCS)
        /// </summary>
        public static void StopVnibServices()
        {
            if (HardwareServiceRunning == false)
            {
                return;
            }

            // This mirrors StartVnibServices: IsRunning is checked so that only running services
            // are stopped, and each block fails independently.
            if (AppSettingsHelper.RunNmeaIfMaster == true)
            {
                try
                {
                    ControllerProxy controller = NMEAController;
                    if (controller != null && controller.IsRunning == true)
                    {
                        controller.Stop();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }
            }

            if (AppSettingsHelper.RunNcsIfMaster == true)
            {
                try
                {
                    ControllerProxy controller = NCSController;
                    if (controller != null && controller.IsRunning == true)
                    {
                        controller.Stop();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }
            }
        }

        /// <summary>
        /// Sends the specified custom command to the hardware service
        /// </summary>
        /// <param name="command">The command to send to the hardware service</param>
        public static void ExecuteHardwareServiceCommand(HardwareServiceControlCommands command)
        {
            try
            {
                // Refresh is needed because ServiceController caches the status it last read.
                if (_HardwareServiceController != null)
                {
                    _HardwareServiceController.Refresh();
                    // A stopped, paused or stopping service matches no case, so the command is
                    // dropped without error.
                    switch (_HardwareServiceController.Status)
                    {
                        // For a pending start or continue, WaitForStatus without a timeout blocks
                        // until the service reports Running, then control falls through to send
                        // the command.
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            _HardwareServiceController.WaitForStatus(ServiceControllerStatus.Running);
                            goto case ServiceControllerStatus.Running;
                        case ServiceControllerStatus.Running:
                            _HardwareServiceController.ExecuteCommand((int)command);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures, including those from ExecuteCommand, are published and swallowed, so
                // callers cannot tell whether the command was delivered.
                ExceptionManager.Publish(exception);
            }
        }

        #region Private Members

        /// <summary>
        /// Same lazy pattern as CipController. A refresh triggered here also tries to fill the CIP,
        /// NCS and OSD fields.
        /// </summary>
        private static ControllerProxy NMEAController
        {
            get
            {
                if (HardwareServiceRunning == false)
                {
                    return null;
                }

                lock (_threadLock)
                {
                    if (_nmeaController == null)
                    {
                        RefreshRemotingInterfaces();
                    }
                    return _nmeaController;
                }
            }
        }

        private static ControllerProxy NCSController
        {
            get
            {
                if (HardwareServiceRunning == false)
                {
                    return null;
                }

                lock (_threadLock)
                {
                    if (_ncsController == null)
                    {
                        RefreshRemotingInterfaces();
                    }
                    return _ncsController;
                }
            }
        }

        /// <summary>
        /// The P38 branch of the refresh never creates an OSD proxy, so on P38 this getter returns
        /// null.
        /// </summary>
        private static ControllerProxy OsdController
        {
            get
            {
                if (HardwareServiceRunning == false)
                {
                    return null;
                }

                lock (_threadLock)
                {
                    if (_osdController == null)
                    {
                        RefreshRemotingInterfaces();
                    }
                    return _osdController;
                }
            }
        }

        private static string CreateUrl(string uri)
        {
            return "ipc://HardwareService/" + uri;
        }

        private static void RefreshRemotingInterfaces()
        {
            // This runs only from the lazy getters after HardwareServiceRunning returned true, so
            // the service controller is non-null here. The branch depends on whether the matched
            // service's display name contains "P38".
            if (_HardwareServiceController.DisplayName.Contains("P38") == false)
            {
                // The 8000i path remarshals on every call, even when only one proxy is missing, so
                // the service re-publishes its objects before the proxies below connect.
                ExecuteHardwareServiceCommand(HardwareServiceControlCommands.RemarshalControllers);
                if (_cipController == null)
                {
                    // Activator.GetObject only builds a local transparent proxy and does not
                    // contact the server.
                    Torrimex.Cip.RemotingInterfaces.ICipController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.ICipController), CreateUrl("CipController.rem")) as Torrimex.Cip.RemotingInterfaces.ICipController;
                    try
                    {
                        // This is the first remote round trip. A RemotingException leaves the
                        // field null so that a later access retries, while other exception types
                        // propagate out through the getter.
                        tmp.ToString();
                        _cipController = new CipProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _cipController = null;
                    }
                }
                // The NMEA, NCS and OSD proxies follow the same connect-and-probe pattern under
                // their own object URIs.
                if (_nmeaController == null)
                {
                    Torrimex.Cip.RemotingInterfaces.IController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.IController), CreateUrl("NMEAController.rem")) as Torrimex.Cip.RemotingInterfaces.IController;
                    try
                    {
                        tmp.ToString();
                        _nmeaController = new ControllerProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _nmeaController = null;
                    }
                }
                if (_ncsController == null)
                {
                    Torrimex.Cip.RemotingInterfaces.IController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.IController), CreateUrl("NCSController.rem")) as Torrimex.Cip.RemotingInterfaces.IController;
                    try
                    {
                        tmp.ToString();
                        _ncsController = new ControllerProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _ncsController = null;
                    }
                }
                if (_osdController == null)
                {
                    Torrimex.Cip.RemotingInterfaces.IController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.IController), CreateUrl("OsdController.rem")) as Torrimex.Cip.RemotingInterfaces.IController;
                    try
                    {
                        tmp.ToString();
                        _osdController = new ControllerProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _osdController = null;
                    }
                }
            }
            else
            {
                // The P38 path skips the remarshal entirely once CIP, NMEA and NCS are all
                // connected. OSD is not part of this test.
                if ((_cipController != null) && (_nmeaController != null) && (_ncsController != null))
                {
                    return;
                }

                ExecuteHardwareServiceCommand(HardwareServiceControlCommands.RemarshalControllers);

                if (_cipController == null)
                {
                    // The same URI names as on the 8000i path are used. Passing the P38-typed
                    // result to CipProxy selects its P38 constructor, so calls are later routed
                    // through the P38 interface.
                    Welmelio.P38.Cip.RemotingInterfaces.ICipController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.ICipController), CreateUrl("CipController.rem")) as Welmelio.P38.Cip.RemotingInterfaces.ICipController;
                    try
                    {
                        tmp.ToString(); // this has the effect of testing if the server is available
                        _cipController = new CipProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _cipController = null;
                    }
                }

                if (_nmeaController == null)
                {
                    Welmelio.P38.Cip.RemotingInterfaces.IController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.IController), CreateUrl("NMEAController.rem")) as Welmelio.P38.Cip.RemotingInterfaces.IController;
                    try
                    {
                        tmp.ToString(); // this has the effect of testing if the server is available
                        _nmeaController = new ControllerProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _nmeaController = null;
                    }
                }

                if (_ncsController == null)
                {
                    Welmelio.P38.Cip.RemotingInterfaces.IController tmp = Activator.GetObject(typeof(Torrimex.Cip.RemotingInterfaces.IController), CreateUrl("NCSController.rem")) as Welmelio.P38.Cip.RemotingInterfaces.IController;
                    try
                    {
                        tmp.ToString(); // this has the effect of testing if the server is available
                        _ncsController = new ControllerProxy(tmp);
                    }
                    catch (RemotingException)
                    {
                        _ncsController = null;
                    }
                }
            }
        }
        #endregion
    }
}
