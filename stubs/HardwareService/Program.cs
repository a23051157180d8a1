// Stand-in for the hardware service, which drives the controller board of the unit:
// `mono HardwareService.exe 8000i` or `mono HardwareService.exe P38` plays the service of that
// generation until it is killed. Its device keeps what is set and returns it when read, takes its
// readings from App.config, and prints one line for each call it receives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.ServiceProcess;
using Torrimex.Cip.RemotingInterfaces;
using Welmelio.P38.Cip.RemotingInterfaces;
using P38 = Welmelio.P38.Cip.RemotingInterfaces;
using T8000i = Torrimex.Cip.RemotingInterfaces;

namespace HardwareService
{
    public class HardwareService : ServiceBase
    {
        private readonly Dictionary<string, MarshalByRefObject> _controllers = new Dictionary<string, MarshalByRefObject>();

        private HardwareService(bool p38)
        {
            ServiceName = p38 ? "P38 Hardware Service" : "Torrimex Hardware Service";
            _controllers["CipController.rem"] = new CipController();
            _controllers["NMEAController.rem"] = new Controller("NMEA");
            _controllers["NCSController.rem"] = new Controller("NCS");
            if (!p38)
                _controllers["OsdController.rem"] = new Controller("OSD");
            OnCustomCommand(129);
        }

        public static void Main(string[] args)
        {
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new IpcChannel(new Hashtable { ["portName"] = "HardwareService" }, null, provider), false);
            Run(new HardwareService(args[0] == "P38"));
        }

        /// <summary>
        /// 128 disconnects the controllers, 129 publishes them, 130 does both.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            Controller.Log(command);
            foreach (KeyValuePair<string, MarshalByRefObject> controller in _controllers)
            {
                if (command != 129)
                    RemotingServices.Disconnect(controller.Value);
                if (command != 128)
                    RemotingServices.Marshal(controller.Value, controller.Key);
            }
        }
    }

    public class Controller : MarshalByRefObject, T8000i.IController, P38.IController
    {
        private readonly string _name;
        private bool _running;

        public Controller(string name)
        {
            _name = name;
        }

        public bool IsRunning => Log(_running, _name + " IsRunning");

        public void Start() => _running = Log(true, _name + " Start");

        public void Stop() => _running = Log(false, _name + " Stop");

        public override object InitializeLifetimeService() => null;

        public static T Log<T>(T value, [CallerMemberName] string call = null)
        {
            object shown = value is IEnumerable items && !(value is string) ? string.Join(",", items.Cast<object>()) : (object)value;
            Console.WriteLine(call + " " + shown);
            return value;
        }

        protected static string Reading(string key) => ConfigurationManager.AppSettings[key];

        protected static decimal Number(string key) => decimal.Parse(Reading(key), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The controller of either generation; each generation's client calls only its own members.
    /// </summary>
    public class CipController : Controller, T8000i.ICipController, P38.ICipController
    {
        private bool _alarm, _gpsPower, _usbPower, _navbusOn;
        private byte _screenLevel, _digitalOnlyLevel, _keypadLevel, _keypadLevelConfig;
        private decimal _screenLevelConfig, _digitalOnlyLevelConfig;
        private (byte, ushort, byte, ushort) _keyBeepConfig;
        private KeyBeepType[][] _keyBeepMask, _keyBeepMaskConfig;
        private NavbusInfoData _navbusInfo;
        private readonly Dictionary<byte, NavbusDataFrequency> _navbusFrequencies = new Dictionary<byte, NavbusDataFrequency>();
        private readonly Dictionary<byte, DisplayPowerState> _displayPower = new Dictionary<byte, DisplayPowerState>();
        private readonly List<IControlMessageListener> _controlListeners = new List<IControlMessageListener>();
        private readonly List<INavbusMessageListener> _navbusListeners = new List<INavbusMessageListener>();

        public CipController() : base("Cip")
        {
        }

        public void ActivateExternalAlarm() => _alarm = Log(true);
        public void ResetExternalAlarm() => _alarm = Log(false);
        public ExternalAlarmStatus GetExternalAlarmStatus() => Log(new ExternalAlarmStatus { IsSet = _alarm, IsTripped = bool.Parse(Reading("ExternalAlarmCurrentOverload")) });
        public void TurnOnExternalAlarm() => _alarm = Log(true);
        public void ClearAlarms() => _alarm = Log(false);
        public bool ExternalAlarmActivated => Log(_alarm);
        public bool ExternalAlarmCurrentOverload => Log(bool.Parse(Reading("ExternalAlarmCurrentOverload")));

        public void AddControlListener(IControlMessageListener listener)
        {
            _controlListeners.Add(listener);
            Log(_controlListeners.Count);
        }

        public void RemoveControlListener(IControlMessageListener listener) => Log(_controlListeners.Remove(listener));

        public void AddNavbusListener(INavbusMessageListener listener)
        {
            _navbusListeners.Add(listener);
            Log(_navbusListeners.Count);
        }

        public void RemoveNavbusListener(INavbusMessageListener listener) => Log(_navbusListeners.Remove(listener));

        public void Calibrate() => Log("");
        public void SetGpsPower(bool isOn) => _gpsPower = Log(isOn);
        public void EnableUsbPower(bool enabled) => _usbPower = Log(enabled);

        public DisplayPowerState GetDisplayPowerState(byte displayNumber) => Log(_displayPower.TryGetValue(displayNumber, out DisplayPowerState state) ? state : DisplayPowerState.DisplayPowerOn);
        public DisplayPowerState SetDisplayPowerState(byte displayNumber, DisplayPowerState displayPowerState) => _displayPower[displayNumber] = Log(displayPowerState);

        public string[] GetHardwareVersionStrings() => Log(Reading("HardwareVersionStrings").Split(','));
        public void GetPCFirmwareVersion(out string firmwareVersion, out string deviceType) => Log((firmwareVersion, deviceType) = (Reading("FirmwareVersion"), Reading("DeviceType")));
        public FirmwareInformation FirmwareVersion => Log(new FirmwareInformation { Version = Reading("FirmwareVersion"), DeviceType = Reading("DeviceType") });
        public string ProductSerial => Log(Reading("ProductSerial"));

        public void GetKeyBeepConfig(out byte normalKeyBeepLength, out ushort normalKeyBeepFrequency, out byte errorKeyBeepLength, out ushort errorKeyBeepFrequency) => (normalKeyBeepLength, normalKeyBeepFrequency, errorKeyBeepLength, errorKeyBeepFrequency) = Log(_keyBeepConfig);
        public void SetKeyBeepConfig(byte normalKeyBeepLength, ushort normalKeyBeepFrequency, byte errorKeyBeepLength, ushort errorKeyBeepFrequency) => _keyBeepConfig = Log((normalKeyBeepLength, normalKeyBeepFrequency, errorKeyBeepLength, errorKeyBeepFrequency));
        public void SetKeyBeepMask(KeyBeepType[][] keyBeepMask) => _keyBeepMask = Log(keyBeepMask);
        public KeyBeepType[][] GetKeyBeepMaskConfig() => Log(_keyBeepMaskConfig);
        public void SetKeyBeepMaskConfig(KeyBeepType[][] keyBeepMask) => _keyBeepMaskConfig = Log(keyBeepMask);
        public void SetBeeper(byte beeperLength, ushort beeperFrequency) => Log((beeperLength, beeperFrequency));

        public KeypadDescriptor[] GetKeypads() => Log(Enumerable.Range(0, int.Parse(Reading("Keypads"))).Select(i => new KeypadDescriptor()).ToArray());
        public void SetKeypadBacklightLevel(byte backlightLevel) => _keypadLevel = Log(backlightLevel);
        public byte GetKeypadBacklightLevelConfig() => Log(_keypadLevelConfig);
        public void SetKeypadBacklightLevelConfig(byte backlightLevel) => _keypadLevelConfig = Log(backlightLevel);

        public byte GetScreenBacklightLevel() => Log(_screenLevel);
        public void SetScreenBacklightLevel(byte backlightLevel) => _screenLevel = Log(backlightLevel);
        public byte GetScreenBacklightLevelConfig() => Log((byte)_screenLevelConfig);
        public void SetScreenBacklightLevelConfig(byte backlightLevel) => _screenLevelConfig = Log(backlightLevel);
        public byte DviPortDigitalAnalogueBacklightLevel { get => Log(_screenLevel); set => _screenLevel = Log(value); }
        public byte DviPortDigitalOnlyBacklightLevel { get => Log(_digitalOnlyLevel); set => _digitalOnlyLevel = Log(value); }
        public decimal DviPortDigitalAnalogueBacklightLevelConfigFile { get => Log(_screenLevelConfig); set => _screenLevelConfig = Log(value); }
        public decimal DviPortDigitalOnlyBacklightLevelConfigFile { get => Log(_digitalOnlyLevelConfig); set => _digitalOnlyLevelConfig = Log(value); }

        public Temperature GetTemperature() => Log(new Temperature { PsuTemperature = (int)Number("PsuTemperature") });
        public Voltage GetVoltage() => Log(new Voltage { V33 = Hundredths("Voltage3p3"), V5 = Hundredths("Voltage5"), V9 = Hundredths("Voltage9"), Vin = Hundredths("VoltageIn") });
        public decimal PsuTemperature => Log(Number("PsuTemperature"));
        public VoltageList Voltage => Log(new VoltageList { Voltage3p3 = Number("Voltage3p3"), Voltage5 = Number("Voltage5"), VoltageIn = Number("VoltageIn") });
        public MonitorType DviPortDigitalAnalogueMonitorType => Log(Monitor("DviPortDigitalAnalogueMonitorType"));
        public MonitorType DviPortDigitalOnlyMonitorType => Log(Monitor("DviPortDigitalOnlyMonitorType"));

        public void NavbusOnOff(bool isOn) => _navbusOn = Log(isOn);
        public void NavbusDataOut(byte[] data) => Log(data);
        public void NavbusSetDataFrequency(byte navbusMessageType, NavbusDataFrequency frequency) => _navbusFrequencies[navbusMessageType] = Log(frequency);
        public void NavbusSetInfoData(NavbusInfoData infoData) => _navbusInfo = Log(infoData);

        private static int Hundredths(string key) => (int)(Number(key) * 100);

        private static MonitorType Monitor(string key) => (MonitorType)Enum.Parse(typeof(MonitorType), Reading(key));
    }
}
