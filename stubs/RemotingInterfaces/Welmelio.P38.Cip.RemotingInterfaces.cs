// Stand-in for the P38 hardware service's remoting contract: the members the library calls.
using System;

namespace Welmelio.P38.Cip.RemotingInterfaces
{
    public interface IController
    {
        bool IsRunning { get; }
        void Start();
        void Stop();
    }

    public interface ICipController : IController
    {
        void TurnOnExternalAlarm();
        void ClearAlarms();
        bool ExternalAlarmActivated { get; }
        bool ExternalAlarmCurrentOverload { get; }
        FirmwareInformation FirmwareVersion { get; }
        byte DviPortDigitalAnalogueBacklightLevel { get; set; }
        byte DviPortDigitalOnlyBacklightLevel { get; set; }
        decimal DviPortDigitalAnalogueBacklightLevelConfigFile { get; set; }
        decimal DviPortDigitalOnlyBacklightLevelConfigFile { get; set; }
        decimal PsuTemperature { get; }
        VoltageList Voltage { get; }
        string ProductSerial { get; }
        MonitorType DviPortDigitalAnalogueMonitorType { get; }
        MonitorType DviPortDigitalOnlyMonitorType { get; }
        void EnableUsbPower(bool enabled);
    }

    public enum MonitorType
    {
        LorneviaDI10,
        LorneviaDI15,
        None,
        Unknown
    }

    [Serializable]
    public class FirmwareInformation
    {
        public string Version;
        public string DeviceType;
    }

    /// <summary>
    /// Rail voltages in volts.
    /// </summary>
    [Serializable]
    public class VoltageList
    {
        public decimal Voltage3p3;
        public decimal Voltage5;
        public decimal VoltageIn;
    }
}
