/*
 * Wraps one hardware controller from either of two interface families behind a single set of
 * methods, and dispatches on which of two fields the chosen constructor filled. Each method
 * forwards to the 8000i interface when that field is set. Otherwise it maps the call onto the P38
 * interface or, where the P38 path has no counterpart, does nothing or returns a fixed default
 * such as zero, null, an empty array or DisplayPowerNotSupported. The last few members work the
 * other way round and act only on P38. Start, Stop and IsRunning come from ControllerProxy, which
 * is handed the same object.
 */
using Torrimex.Cip.RemotingInterfaces;
using Welmelio.P38.Cip.RemotingInterfaces;
using System;
using System.Runtime.Remoting;

namespace Torrimex.Navsuite.HardwareServiceInterface
{
    public class CipProxy : ControllerProxy
    {
        /// <summary>
        /// Exactly one of these two fields is non-null for the life of the object. Each constructor
        /// sets one and clears the other, and the base constructor throws ArgumentNullException on
        /// null before either is assigned. Every null test below relies on this.
        /// </summary>
        private Torrimex.Cip.RemotingInterfaces.ICipController _cip8000i;
        private Welmelio.P38.Cip.RemotingInterfaces.ICipController _cipP38;

        /// <summary>
        /// The same controller also goes to the base class, so lifecycle calls reach the same
        /// remote object as the CIP calls.
        /// </summary>
        public CipProxy(Torrimex.Cip.RemotingInterfaces.ICipController controller8000i)
            : base(controller8000i)
        {
            _cip8000i = controller8000i;
            _cipP38 = null;
        }

        public CipProxy(Welmelio.P38.Cip.RemotingInterfaces.ICipController controllerP38)
            : base(controllerP38)
        {
            _cip8000i = null;
            _cipP38 = controllerP38;
        }

        /// <summary>
        /// The else branch has no null test of its own because the single-field rule guarantees the
        /// P38 interface is set. On P38 activation maps to TurnOnExternalAlarm.
        /// </summary>
        public void ActivateExternalAlarm()
        {
            if (_cip8000i != null)
                _cip8000i.ActivateExternalAlarm();
            else
                _cipP38.TurnOnExternalAlarm();
        }

        /// <summary>
        /// Listener registration exists only on 8000i. On P38 the listener is not attached, so it
        /// never receives control messages.
        /// </summary>
        public void AddControlListener(Torrimex.Cip.RemotingInterfaces.IControlMessageListener listener)
        {
            if (_cip8000i != null)
                _cip8000i.AddControlListener(listener);
        }

        /// <summary>
        /// As with control listeners, a navbus listener passed on P38 is never attached, and the
        /// matching Remove calls below are likewise ignored.
        /// </summary>
        public void AddNavbusListener(Torrimex.Cip.RemotingInterfaces.INavbusMessageListener listener)
        {
            if (_cip8000i != null)
                _cip8000i.AddNavbusListener(listener);
        }

        public void Calibrate()
        {
            if (_cip8000i != null)
                _cip8000i.Calibrate();
        }

        /// <summary>
        /// P38 has no per-display power control here, so any display number gives
        /// DisplayPowerNotSupported rather than an exception.
        /// </summary>
        public DisplayPowerState GetDisplayPowerState(byte displayNumber)
        {
            if (_cip8000i != null)
                return _cip8000i.GetDisplayPowerState(displayNumber);
            else
                return Torrimex.Cip.RemotingInterfaces.DisplayPowerState.DisplayPowerNotSupported;
        }

        public ExternalAlarmStatus GetExternalAlarmStatus()
        {
            if (_cip8000i != null)
                return _cip8000i.GetExternalAlarmStatus();
            else
            {
                // The P38 status is assembled from two separate property reads. IsSet mirrors
                // whether the alarm is activated, and IsTripped mirrors whether a current overload
                // is flagged.
                ExternalAlarmStatus status = new ExternalAlarmStatus();
                status.IsSet = _cipP38.ExternalAlarmActivated;
                status.IsTripped = _cipP38.ExternalAlarmCurrentOverload;
                return status;
            }
        }

        /// <summary>
        /// On P38 this returns an empty array rather than null, so callers can read Length without
        /// a null check.
        /// </summary>
        public string[] GetHardwareVersionStrings()
        {
            if (_cip8000i != null)
                return _cip8000i.GetHardwareVersionStrings();
            else
                return new string[0];
        }

        public void GetKeyBeepConfig(out byte normalKeyBeepLength, out ushort normalKeyBeepFrequency, out byte errorKeyBeepLength, out ushort errorKeyBeepFrequency)
        {
            // C# requires every out parameter to be assigned before return, so these zeros are
            // what P38 callers receive. On 8000i the remote call overwrites all four.
            normalKeyBeepLength = 0;
            normalKeyBeepFrequency = 0;
            errorKeyBeepLength = 0;
            errorKeyBeepFrequency = 0;

            if (_cip8000i != null)
                _cip8000i.GetKeyBeepConfig(out normalKeyBeepLength, out normalKeyBeepFrequency, out errorKeyBeepLength, out errorKeyBeepFrequency);
        }

        /// <summary>
        /// Unlike the array getters around it, this yields null on P38, so callers must test for
        /// null before reading the mask.
        /// </summary>
        public KeyBeepType[][] GetKeyBeepMaskConfig()
        {
            if (_cip8000i != null)
                return _cip8000i.GetKeyBeepMaskConfig();
            else
                return null;
        }

        public byte GetKeypadBacklightLevelConfig()
        {
            if (_cip8000i != null)
                return _cip8000i.GetKeypadBacklightLevelConfig();
            else
                return 0;
        }

        /// <summary>
        /// The empty array returned on P38 is what KeypadHelper reads as no keypad attached.
        /// </summary>
        public KeypadDescriptor[] GetKeypads()
        {
            if (_cip8000i != null)
                return _cip8000i.GetKeypads();
            else
                return new KeypadDescriptor[0];
        }

        public void GetPCFirmwareVersion(out string firmwareVersion, out string deviceType)
        {
            if (_cip8000i != null)
                _cip8000i.GetPCFirmwareVersion(out firmwareVersion, out deviceType);
            else
            {
                // FirmwareVersion is read once, and both outputs are taken from that one value.
                // DeviceType is turned into text by its ToString.
                FirmwareInformation fv = _cipP38.FirmwareVersion;
                firmwareVersion = fv.Version;
                deviceType = fv.DeviceType.ToString();
            }
        }

        public byte GetScreenBacklightLevel()
        {
            if (_cip8000i != null)
                return _cip8000i.GetScreenBacklightLevel();
            else
            {
                // Reports the P38 level plus one, capped at 100, with a result of 1 reported as 0;
                // for example 0 gives 0, 49 gives 50 and 99 or more gives 100.
                int bl = _cipP38.DviPortDigitalAnalogueBacklightLevel + 1;
                if (bl > 100)
                    bl = 100;
                if (bl == 1)
                    bl = 0;
                return (byte)bl;
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even on the P38 path, so a stored 50.5 reports as 50 and
        /// 51.5 reports as 52.
        /// </summary>
        public byte GetScreenBacklightLevelConfig()
        {
            if (_cip8000i != null)
                return _cip8000i.GetScreenBacklightLevelConfig();
            else
                return (byte)Math.Round(_cipP38.DviPortDigitalAnalogueBacklightLevelConfigFile);
        }

        public Temperature GetTemperature()
        {
            if (_cip8000i != null)
                return _cip8000i.GetTemperature();
            else
            {
                // Only the PSU reading is mapped, and the int cast truncates it toward zero, so
                // 41.9 gives 41. The other Temperature members keep their defaults.
                Temperature temperature = new Temperature();
                temperature.PsuTemperature = (int)_cipP38.PsuTemperature;
                return temperature;
            }
        }

        public Voltage GetVoltage()
        {
            if (_cip8000i != null)
                return _cip8000i.GetVoltage();
            else
            {
                VoltageList vl = _cipP38.Voltage;
                Voltage voltage = new Voltage();
                // Each P38 voltage is scaled by 100 and truncated to an int, so 5.0 becomes 500
                // and 12.0 becomes 1200.
                voltage.V33 = (int)(vl.Voltage3p3 * 100);
                voltage.V5 = (int)(vl.Voltage5 * 100);
                // V9 has no P38 reading on this path, so it is reported as 0.
                voltage.V9 = 0;
                voltage.Vin = (int)(vl.VoltageIn * 100);
                return voltage;
            }
        }

        /// <summary>
        /// The navbus output, power, frequency and info calls are 8000i-only and are ignored on
        /// P38.
        /// </summary>
        public void NavbusDataOut(byte[] data)
        {
            if (_cip8000i != null)
                _cip8000i.NavbusDataOut(data);
        }

        public void NavbusOnOff(bool isOn)
        {
            if (_cip8000i != null)
                _cip8000i.NavbusOnOff(isOn);
        }

        public void NavbusSetDataFrequency(byte navbusMessageType, NavbusDataFrequency frequency)
        {
            if (_cip8000i != null)
                _cip8000i.NavbusSetDataFrequency(navbusMessageType, frequency);
        }

        public void NavbusSetInfoData(NavbusInfoData infoData)
        {
            if (_cip8000i != null)
                _cip8000i.NavbusSetInfoData(infoData);
        }

        public void RemoveControlListener(Torrimex.Cip.RemotingInterfaces.IControlMessageListener listener)
        {
            if (_cip8000i != null)
                _cip8000i.RemoveControlListener(listener);
        }

        public void RemoveNavbusListener(Torrimex.Cip.RemotingInterfaces.INavbusMessageListener listener)
        {
            if (_cip8000i != null)
                _cip8000i.RemoveNavbusListener(listener);
        }


        public void ResetExternalAlarm()
        {
            if (_cip8000i != null)
                _cip8000i.ResetExternalAlarm();
            else
                _cipP38.ClearAlarms();
        }

        /// <summary>
        /// The beeper, GPS power, key beep and keypad backlight setters have no P38 mapping and do
        /// nothing there.
        /// </summary>
        public void SetBeeper(byte beeperLength, ushort beeperFrequency)
        {
            if (_cip8000i != null)
                _cip8000i.SetBeeper(beeperLength, beeperFrequency);
        }

        /// <summary>
        /// On P38 the requested state is not applied, and the return value reports that it is not
        /// supported.
        /// </summary>
        public DisplayPowerState SetDisplayPowerState(byte displayNumber, DisplayPowerState displayPowerState)
        {
            if (_cip8000i != null)
                return _cip8000i.SetDisplayPowerState(displayNumber, displayPowerState);
            else
                return Torrimex.Cip.RemotingInterfaces.DisplayPowerState.DisplayPowerNotSupported;
        }

        public void SetGpsPower(bool isOn)
        {
            if (_cip8000i != null)
                _cip8000i.SetGpsPower(isOn);
        }

        public void SetKeyBeepConfig(byte normalKeyBeepLength, ushort normalKeyBeepFrequency, byte errorKeyBeepLength, ushort errorKeyBeepFrequency)
        {
            if (_cip8000i != null)
                _cip8000i.SetKeyBeepConfig(normalKeyBeepLength, normalKeyBeepFrequency, errorKeyBeepLength, errorKeyBeepFrequency);
        }

        public void SetKeyBeepMask(KeyBeepType[][] keyBeepMask)
        {
            if (_cip8000i != null)
                _cip8000i.SetKeyBeepMask(keyBeepMask);
        }

        public void SetKeyBeepMaskConfig(KeyBeepType[][] keyBeepMask)
        {
            if (_cip8000i != null)
                _cip8000i.SetKeyBeepMaskConfig(keyBeepMask);
        }

        public void SetKeypadBacklightLevel(byte backlightLevel)
        {
            if (_cip8000i != null)
                _cip8000i.SetKeypadBacklightLevel(backlightLevel);
        }

        public void SetKeypadBacklightLevelConfig(byte backlightLevel)
        {
            if (_cip8000i != null)
                _cip8000i.SetKeypadBacklightLevelConfig(backlightLevel);
        }

        /// <summary>
        /// On P38 the byte is stored unchanged in the live analogue-port level, which
        /// GetScreenBacklightLevel reads and adjusts.
        /// </summary>
        public void SetScreenBacklightLevel(byte backlightLevel)
        {
            if (_cip8000i != null)
                _cip8000i.SetScreenBacklightLevel(backlightLevel);
            else
                _cipP38.DviPortDigitalAnalogueBacklightLevel = backlightLevel;
        }

        /// <summary>
        /// On P38 this writes the configuration-file level, which is separate from the live level
        /// and is rounded by GetScreenBacklightLevelConfig when read back.
        /// </summary>
        public void SetScreenBacklightLevelConfig(byte backlightLevel)
        {
            if (_cip8000i != null)
                _cip8000i.SetScreenBacklightLevelConfig(backlightLevel);
            else
                _cipP38.DviPortDigitalAnalogueBacklightLevelConfigFile = backlightLevel;
        }

        /// <summary>
        /// Only P38 supplies a serial number. On 8000i the result is an empty string.
        /// </summary>
        public string ProductSerial
        {
            get
            {
                if (_cipP38 != null)
                    return _cipP38.ProductSerial;
                else
                    return "";
            }
        }

        /// <summary>
        /// The P38 monitor types are cast to this enum by underlying value, so member order
        /// matters: 0 is LorneviaDI10, 1 LorneviaDI15, 2 None and 3 Unknown. A value outside 0 to 3
        /// gives an unnamed enum value.
        /// </summary>
        public enum MonitorConnected { LorneviaDI10, LorneviaDI15, None, Unknown };

        public MonitorConnected Connected
        {
            get
            {
                // Unknown is also the result on 8000i, which has no monitor type query here.
                MonitorConnected conn = CipProxy.MonitorConnected.Unknown;
                if (_cipP38 != null)
                    conn = (CipProxy.MonitorConnected)_cipP38.DviPortDigitalAnalogueMonitorType;

                return conn;
            }
        }

        public MonitorConnected ConnectedDigitalOnly
        {
            get
            {
                // This uses the same value-based cast as Connected, but for the digital-only DVI
                // port.
                MonitorConnected conn = CipProxy.MonitorConnected.Unknown;
                if (_cipP38 != null)
                    conn = (CipProxy.MonitorConnected)_cipP38.DviPortDigitalOnlyMonitorType;

                return conn;
            }
        }

        /// <summary>
        /// USB power control exists only on P38. On 8000i the call is ignored.
        /// </summary>
        public void EnableUsbPower(bool enabled)
        {
            if (_cipP38 != null)
                _cipP38.EnableUsbPower(enabled);
        }

        public byte GetScreenBacklightLevelDigitalOnly()
        {
            if (_cipP38 != null)
            {
                // This uses the same plus-one, cap and 1-to-0 mapping as the analogue-port getter,
                // so 50 gives 51 and 150 gives 100. On 8000i the result is 0.
                int bl = _cipP38.DviPortDigitalOnlyBacklightLevel + 1;
                if (bl > 100)
                    bl = 100;
                if (bl == 1)
                    bl = 0;
                return (byte)bl;
            }
            else
                return 0;
        }

        public byte GetScreenBacklightLevelConfigDigitalOnly()
        {
            // Halves round to even, as in the analogue-port config getter. On 8000i the result is
            // 0.
            if (_cipP38 != null)
                return (byte)Math.Round(_cipP38.DviPortDigitalOnlyBacklightLevelConfigFile);
            else
                return 0;
        }

        public void SetScreenBacklightLevelDigitalOnly(byte backlightLevel)
        {
            // The digital-only setters write P38 properties directly and do nothing on 8000i.
            if (_cipP38 != null)
                _cipP38.DviPortDigitalOnlyBacklightLevel = backlightLevel;
        }

        public void SetScreenBacklightLevelConfigDigitalOnly(byte backlightLevel)
        {
            if (_cipP38 != null)
                _cipP38.DviPortDigitalOnlyBacklightLevelConfigFile = backlightLevel;
        }

    }
}
