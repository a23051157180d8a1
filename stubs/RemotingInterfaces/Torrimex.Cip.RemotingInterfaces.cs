// Stand-in for the 8000i hardware service's remoting contract: the members the library calls.
using System;

namespace Torrimex.Cip.RemotingInterfaces
{
    public interface IController
    {
        bool IsRunning { get; }
        void Start();
        void Stop();
    }

    public interface ICipController : IController
    {
        void ActivateExternalAlarm();
        void ResetExternalAlarm();
        ExternalAlarmStatus GetExternalAlarmStatus();
        void AddControlListener(IControlMessageListener listener);
        void RemoveControlListener(IControlMessageListener listener);
        void AddNavbusListener(INavbusMessageListener listener);
        void RemoveNavbusListener(INavbusMessageListener listener);
        void Calibrate();
        void SetGpsPower(bool isOn);
        DisplayPowerState GetDisplayPowerState(byte displayNumber);
        DisplayPowerState SetDisplayPowerState(byte displayNumber, DisplayPowerState displayPowerState);
        string[] GetHardwareVersionStrings();
        void GetPCFirmwareVersion(out string firmwareVersion, out string deviceType);
        void GetKeyBeepConfig(out byte normalKeyBeepLength, out ushort normalKeyBeepFrequency, out byte errorKeyBeepLength, out ushort errorKeyBeepFrequency);
        void SetKeyBeepConfig(byte normalKeyBeepLength, ushort normalKeyBeepFrequency, byte errorKeyBeepLength, ushort errorKeyBeepFrequency);
        void SetKeyBeepMask(KeyBeepType[][] keyBeepMask);
        KeyBeepType[][] GetKeyBeepMaskConfig();
        void SetKeyBeepMaskConfig(KeyBeepType[][] keyBeepMask);
        void SetBeeper(byte beeperLength, ushort beeperFrequency);
        KeypadDescriptor[] GetKeypads();
        void SetKeypadBacklightLevel(byte backlightLevel);
        byte GetKeypadBacklightLevelConfig();
        void SetKeypadBacklightLevelConfig(byte backlightLevel);
        byte GetScreenBacklightLevel();
        void SetScreenBacklightLevel(byte backlightLevel);
        byte GetScreenBacklightLevelConfig();
        void SetScreenBacklightLevelConfig(byte backlightLevel);
        Temperature GetTemperature();
        Voltage GetVoltage();
        void NavbusOnOff(bool isOn);
        void NavbusDataOut(byte[] data);
        void NavbusSetDataFrequency(byte navbusMessageType, NavbusDataFrequency frequency);
        void NavbusSetInfoData(NavbusInfoData infoData);
    }

    public interface IControlMessageListener
    {
    }

    public interface INavbusMessageListener
    {
    }

    public enum DisplayPowerState
    {
        DisplayPowerOff,
        DisplayPowerOn,
        DisplayPowerNotSupported
    }

    public enum KeyBeepType
    {
        None,
        Normal,
        Error
    }

    public enum NavbusDataFrequency
    {
        Off,
        Low,
        High
    }

    [Serializable]
    public class ExternalAlarmStatus
    {
        public bool IsSet;
        public bool IsTripped;
    }

    [Serializable]
    public class KeypadDescriptor
    {
    }

    [Serializable]
    public class Temperature
    {
        public int PsuTemperature;
    }

    /// <summary>
    /// Rail voltages in hundredths of a volt.
    /// </summary>
    [Serializable]
    public class Voltage
    {
        public int V33;
        public int V5;
        public int V9;
        public int Vin;
    }

    [Serializable]
    public class NavbusInfoData
    {
    }
}
