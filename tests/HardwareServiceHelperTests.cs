/*
 * Tests HardwareServiceHelper, KeypadHelper and CipProxy against the stub hardware service of each
 * generation, 8000i and P38. Each test has Harness run an application function against a service
 * of a chosen generation. It then compares the function's result, and often Harness.Calls, which
 * the assertions expect in Controller.Log's form of member name, a space, then the value. The
 * services share the IPC port HardwareService and the ServiceControl folder under the temp path,
 * so the assembly runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Torrimex.Cip.RemotingInterfaces;
using Xunit;
using P38 = Welmelio.P38.Cip.RemotingInterfaces;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Navsuite.HardwareServiceInterface.Tests
{
    /// <summary>
    /// xUnit builds one Harness for the whole class before its first test.
    /// </summary>
    public class HardwareServiceHelperTests : IClassFixture<Harness>
    {
        /// <summary>
        /// The stub service's Main treats only "P38" as the P38; any other first argument gives the
        /// 8000i.
        /// </summary>
        private static readonly string[] Generations = { "8000i", "P38" };

        [Fact]
        public void FindsTheServiceOfTheConfiguredProduct()
        {
            // Gives null when no service is running, so a stopped service or one of the wrong
            // generation fails the Equal; the names are the ServiceName the stub picks for each
            // generation.
            Func<string> runningService = () => HardwareServiceHelper.HardwareServiceRunning ? HardwareServiceHelper.HardwareServiceController.DisplayName : null;
            Assert.Equal("Torrimex Hardware Service", Harness.On("8000i", runningService));
            Assert.Equal("P38 Hardware Service", Harness.On("P38", runningService));
        }

        [Fact]
        public void ConnectsOnceAndCachesTheController()
        {
            foreach (string generation in Generations)
            {
                // The second comparison checks that a repeated read returns the same proxy object
                // rather than a new connection.
                Assert.True(Harness.On(generation, () => HardwareServiceHelper.CipController != null && HardwareServiceHelper.CipController == HardwareServiceHelper.CipController));
                // The test expects connecting to log only command 130, which disconnects and then
                // republishes every controller, and nothing more for the second read.
                Assert.Equal(new[] { "OnCustomCommand 130" }, Harness.Calls);
            }
        }

        [Fact]
        public void ConnectIsRetriedWhenTheServiceDoesNotAnswer()
        {
            Harness.Use("8000i");
            Harness application = Harness.Start("8000i");
            Assert.True(application.Run(() => HardwareServiceHelper.HardwareServiceRunning));
            // With the service gone, the same application must now read not running and get no
            // controller.
            Harness.Use(null);
            Assert.False(application.Run(() => HardwareServiceHelper.HardwareServiceRunning));
            Assert.False(application.Run(() => HardwareServiceHelper.CipController != null));
            // This application is started while no service runs, so its first look fails.
            Harness stoppedAtStart = Harness.Start("8000i");
            Assert.False(stoppedAtStart.Run(() => HardwareServiceHelper.HardwareServiceRunning));
            Harness.Use("8000i");
            // Once the service is back, the first application connects on this read, so the
            // earlier failure was not kept as a null controller.
            Assert.True(application.Run(() => HardwareServiceHelper.CipController != null));
            // Command 129 only publishes the controllers; the next assertion checks that it
            // reached the service.
            stoppedAtStart.Run(() => { HardwareServiceHelper.ExecuteHardwareServiceCommand(HardwareServiceControlCommands.MarshalControllers); return true; });
            Assert.Contains("OnCustomCommand 129", Harness.Calls);
            Assert.True(stoppedAtStart.Run(() => HardwareServiceHelper.CipController != null));
        }

        [Fact]
        public void AbsentOrStoppedServiceReadsAsNotRunning()
        {
            // Each helper call must return without throwing when there is no service to reach, and
            // every query must read false.
            Func<bool> application = () =>
            {
                HardwareServiceHelper.StartVnibServices();
                HardwareServiceHelper.StopVnibServices();
                HardwareServiceHelper.ExecuteHardwareServiceCommand(HardwareServiceControlCommands.RemarshalControllers);
                return HardwareServiceHelper.HardwareServiceRunning || HardwareServiceHelper.CipController != null || KeypadHelper.KeypadAttached;
            };
            Harness.Use("P38");
            Harness.Use(null);
            // The P38 entry is left in the ServiceControl folder, so this run finds the service
            // installed but stopped.
            Assert.False(Harness.Start("P38").Run(application));
            // Without its entry the service is not installed at all, which is the second case.
            File.Delete(Path.Combine(Path.GetTempPath(), "ServiceControl", "P38 Hardware Service"));
            Assert.False(Harness.Start("P38").Run(application));
        }

        [Fact]
        public void UnmarshalMakesTheControllerUnreachableAndMarshalBringsItBack()
        {
            // Expected: no keypad while the controllers are unpublished, and the keypad again once
            // they are republished.
            Assert.Equal((false, true), Harness.On("8000i", () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                // Command 128 disconnects every controller, so the proxy taken before it stays in
                // hand but its calls throw.
                HardwareServiceHelper.ExecuteHardwareServiceCommand(HardwareServiceControlCommands.UnmarshalControllers);
                bool keypadAttached = KeypadHelper.KeypadAttached;
                Assert.Throws<RemotingException>(() => controller.Calibrate());
                HardwareServiceHelper.ExecuteHardwareServiceCommand(HardwareServiceControlCommands.MarshalControllers);
                return (keypadAttached, KeypadHelper.KeypadAttached);
            }));
        }

        [Fact]
        public void VnibServicesStartAndStopOnlyWhereTheSettingsEnableThem()
        {
            // 8000i.config enables NMEA only, P38.config NCS only.
            foreach (var (generation, enabled) in new[] { ("8000i", "NMEA"), ("P38", "NCS") })
            {
                // Start twice, then Stop: the second Start must find the service running and not
                // start it again.
                Harness.On(generation, () =>
                {
                    HardwareServiceHelper.StartVnibServices();
                    HardwareServiceHelper.StartVnibServices();
                    HardwareServiceHelper.StopVnibServices();
                    return true;
                });
                // Trace for NMEA on the 8000i: the first Start reads IsRunning False and logs
                // Start True, the second only reads IsRunning True, and Stop reads IsRunning True,
                // then logs Stop False.
                string[] expected = { "IsRunning False", "Start True", "IsRunning True", "IsRunning True", "Stop False" };
                // Filtering on a leading N keeps only the NMEA and NCS lines and drops
                // OnCustomCommand; the service that is not enabled must log nothing, not even
                // IsRunning.
                Assert.Equal(expected.Select(call => enabled + " " + call), Harness.Calls.Where(call => call.StartsWith("N")));
            }
        }

        [Fact]
        public void KeypadAttachedWhenTheControllerReportsKeypads()
        {
            // The 8000i stand-in reports one keypad; the P38 reports none.
            Assert.True(Harness.On("8000i", () => KeypadHelper.KeypadAttached));
            Assert.False(Harness.On("P38", () => KeypadHelper.KeypadAttached));
        }

        [Fact]
        public void ExternalAlarmIsActivatedAndReset()
        {
            foreach (string generation in Generations)
            {
                // Both generations must give set, then cleared, and not tripped; in the stub,
                // tripped comes from the ExternalAlarmCurrentOverload setting for either
                // generation.
                Assert.Equal((true, false, false), Harness.On(generation, () =>
                {
                    CipProxy controller = HardwareServiceHelper.CipController;
                    controller.ActivateExternalAlarm();
                    bool activated = controller.GetExternalAlarmStatus().IsSet;
                    controller.ResetExternalAlarm();
                    ExternalAlarmStatus status = controller.GetExternalAlarmStatus();
                    return (activated, status.IsSet, status.IsTripped);
                }));
            }
        }

        [Fact]
        public void ScreenBacklightLevelsAndConfigsAreSetAndRead()
        {
            Func<(int, int, int, int)> application = () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                controller.SetScreenBacklightLevel(70);
                controller.SetScreenBacklightLevelConfig(40);
                controller.SetScreenBacklightLevelDigitalOnly(30);
                controller.SetScreenBacklightLevelConfigDigitalOnly(20);
                return (controller.GetScreenBacklightLevel(), controller.GetScreenBacklightLevelConfig(), controller.GetScreenBacklightLevelDigitalOnly(), controller.GetScreenBacklightLevelConfigDigitalOnly());
            };
            // The 8000i interface has no digital-only members, and the test expects both
            // digital-only reads to give 0.
            Assert.Equal((70, 40, 0, 0), Harness.On("8000i", application));
            // On the P38 each level is expected to read back one higher (70 gives 71, 30 gives
            // 31), while the configs come back as set.
            Assert.Equal((71, 40, 31, 20), Harness.On("P38", application));
        }

        [Fact]
        public void P38BacklightLevelsReadPlusOneCappedAt100AndConfigsRounded()
        {
            // Expected pairs for raw 0, 49, 100 and 255: 0 stays 0, 49 reads 50, 100 stays 100 and
            // 255 is capped at 100; the last two values are the configs.
            Assert.Equal(new[] { 0, 0, 50, 50, 100, 100, 100, 100, 50, 20 }, Harness.On("P38", () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                List<int> levels = new List<int>();
                foreach (byte raw in new byte[] { 0, 49, 100, 255 })
                {
                    controller.SetScreenBacklightLevel(raw);
                    controller.SetScreenBacklightLevelDigitalOnly(raw);
                    levels.Add(controller.GetScreenBacklightLevel());
                    levels.Add(controller.GetScreenBacklightLevelDigitalOnly());
                }
                // The P38 config is a decimal on the device, but CipProxy's setter takes a byte,
                // so the fractional values are written straight to the controller at the address
                // formed by its IPC port and marshal name.
                P38.ICipController device = (P38.ICipController)Activator.GetObject(typeof(P38.ICipController), "ipc://HardwareService/CipController.rem");
                device.DviPortDigitalAnalogueBacklightLevelConfigFile = 49.6m;
                device.DviPortDigitalOnlyBacklightLevelConfigFile = 20.4m;
                // 49.6 is expected to read as 50 and 20.4 as 20, each rounded to the nearest whole
                // level.
                levels.Add(controller.GetScreenBacklightLevelConfig());
                levels.Add(controller.GetScreenBacklightLevelConfigDigitalOnly());
                return levels.ToArray();
            }));
        }

        [Fact]
        public void KeypadBacklightAndKeyBeepsAreSetAndRead()
        {
            // Expected: the keypad config as set, the key-beep config after a round trip, and the
            // first row of the mask config.
            Assert.Equal((25, "20 1000 40 400", "None,Error"), Harness.On("8000i", () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                controller.SetKeypadBacklightLevel(60);
                controller.SetKeypadBacklightLevelConfig(25);
                controller.SetKeyBeepConfig(20, 1000, 40, 400);
                controller.GetKeyBeepConfig(out byte normalLength, out ushort normalFrequency, out byte errorLength, out ushort errorFrequency);
                controller.SetKeyBeepMask(new[] { new[] { KeyBeepType.Normal } });
                controller.SetKeyBeepMaskConfig(new[] { new[] { KeyBeepType.None, KeyBeepType.Error } });
                controller.SetBeeper(5, 800);
                return (controller.GetKeypadBacklightLevelConfig(), normalLength + " " + normalFrequency + " " + errorLength + " " + errorFrequency, string.Join(",", controller.GetKeyBeepMaskConfig()[0]));
            }));
            // The 8000i interface has no getter for the keypad level, so only the logged call
            // shows that the value arrived.
            Assert.Contains("SetKeypadBacklightLevel 60", Harness.Calls);
            // Log joins the outer array, so each row prints as its type name rather than its
            // values; only the prefix can be checked.
            Assert.Contains(Harness.Calls, call => call.StartsWith("SetKeyBeepMask "));
            // Log prints the tuple in ValueTuple's form, (5, 800).
            Assert.Contains("SetBeeper (5, 800)", Harness.Calls);
        }

        [Fact]
        public void DisplayPowerIsSetPerDisplay()
        {
            // SetDisplayPowerState returns the state it stored, and each display number keeps its
            // own state.
            Assert.Equal((DisplayPowerState.DisplayPowerOff, DisplayPowerState.DisplayPowerOff, DisplayPowerState.DisplayPowerOn), Harness.On("8000i", () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                controller.SetDisplayPowerState(2, DisplayPowerState.DisplayPowerOn);
                return (controller.SetDisplayPowerState(1, DisplayPowerState.DisplayPowerOff), controller.GetDisplayPowerState(1), controller.GetDisplayPowerState(2));
            }));
        }

        [Fact]
        public void HealthReadingsAreInWholeDegreesAndHundredthsOfAVolt()
        {
            // The stand-in's App.config: 41.7 degrees, 3.3 V, 5.07 V, 9.12 V and 24.35 V in.
            Func<(int, int, int, int, int)> application = () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                Voltage voltage = controller.GetVoltage();
                return (controller.GetTemperature().PsuTemperature, voltage.V33, voltage.V5, voltage.V9, voltage.Vin);
            };
            // 8000i trace: the int cast truncates 41.7 to 41, 5.07 V times 100 gives 507, and
            // 24.35 V gives 2435.
            Assert.Equal((41, 330, 507, 912, 2435), Harness.On("8000i", application));
            // The P38 VoltageList has no 9 V rail, so V9 stays 0; its decimal temperature is also
            // expected as 41.
            Assert.Equal((41, 330, 507, 0, 2435), Harness.On("P38", application));
        }

        [Fact]
        public void IdentityAndMonitorsComeFromTheController()
        {
            Func<(string, string, string, string, CipProxy.MonitorConnected, CipProxy.MonitorConnected)> application = () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                controller.GetPCFirmwareVersion(out string firmwareVersion, out string deviceType);
                return (string.Join(",", controller.GetHardwareVersionStrings()), firmwareVersion, deviceType, controller.ProductSerial, controller.Connected, controller.ConnectedDigitalOnly);
            };
            // The 8000i interface has no serial and no monitor type, so the test expects an empty
            // serial and Unknown for both ports; the version strings are the setting split on
            // commas and joined again.
            Assert.Equal(("Board 3.2,Keypad 1.4", "2.18.0", "Controller", "", CipProxy.MonitorConnected.Unknown, CipProxy.MonitorConnected.Unknown), Harness.On("8000i", application));
            // The P38 has no hardware version strings, so the join is empty; firmware version and
            // device type come from its FirmwareVersion property, which reads the same settings as
            // the 8000i call.
            Assert.Equal(("", "2.18.0", "Controller", "BB4-000172", CipProxy.MonitorConnected.LorneviaDI15, CipProxy.MonitorConnected.None), Harness.On("P38", application));
        }

        [Fact]
        public void NavbusListenersAndDevicePowerReachThe8000i()
        {
            Harness.On("8000i", () =>
            {
                // The listener goes to the service by reference, which needs a channel in this
                // process for the service to call back on; the GUID keeps the port name unique.
                ChannelServices.RegisterChannel(new IpcChannel("HardwareServiceTests" + Guid.NewGuid()), false);
                CipProxy controller = HardwareServiceHelper.CipController;
                Listener listener = new Listener();
                controller.AddControlListener(listener);
                controller.AddNavbusListener(listener);
                controller.NavbusOnOff(true);
                controller.NavbusSetDataFrequency(5, NavbusDataFrequency.High);
                controller.NavbusSetInfoData(new NavbusInfoData());
                controller.NavbusDataOut(new byte[] { 1, 2, 3 });
                controller.RemoveNavbusListener(listener);
                controller.RemoveControlListener(listener);
                controller.Calibrate();
                controller.SetGpsPower(true);
                controller.EnableUsbPower(true);
                return true;
            });
            // Skip(1) drops the connect's command line; EnableUsbPower is a P38 member, so the
            // 8000i is expected to log nothing for it.
            Assert.Equal(new[] { "AddControlListener 1", "AddNavbusListener 1", "NavbusOnOff True", "NavbusSetDataFrequency High", "NavbusSetInfoData Torrimex.Cip.RemotingInterfaces.NavbusInfoData", "NavbusDataOut 1,2,3", "RemoveNavbusListener True", "RemoveControlListener True", "Calibrate ", "SetGpsPower True" }, Harness.Calls.Skip(1));
        }

        [Fact]
        public void P38LacksThe8000iMembers()
        {
            // Every 8000i-only call must return a default: NotSupported for display power, zeros
            // for key beeps, a null mask, level 0 and no keypads.
            Assert.Equal((DisplayPowerState.DisplayPowerNotSupported, DisplayPowerState.DisplayPowerNotSupported, "0 0 0 0", true, 0, 0), Harness.On("P38", () =>
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                controller.GetKeyBeepConfig(out byte normalLength, out ushort normalFrequency, out byte errorLength, out ushort errorFrequency);
                controller.AddControlListener(new Listener());
                controller.NavbusOnOff(true);
                controller.Calibrate();
                controller.SetGpsPower(true);
                controller.SetKeypadBacklightLevelConfig(25);
                controller.SetKeyBeepMaskConfig(new KeyBeepType[0][]);
                controller.EnableUsbPower(true);
                return (controller.SetDisplayPowerState(1, DisplayPowerState.DisplayPowerOff), controller.GetDisplayPowerState(1), normalLength + " " + normalFrequency + " " + errorLength + " " + errorFrequency, controller.GetKeyBeepMaskConfig() == null, controller.GetKeypadBacklightLevelConfig(), controller.GetKeypads().Length);
            }));
            // Apart from the connect's command, only EnableUsbPower, a P38 member, may reach the
            // service.
            Assert.Equal(new[] { "OnCustomCommand 130", "EnableUsbPower True" }, Harness.Calls);
        }

        /// <summary>
        /// Derives from MarshalByRefObject so the service gets a reference to this object, not a
        /// copy; one instance serves as both kinds of listener.
        /// </summary>
        public class Listener : MarshalByRefObject, IControlMessageListener, INavbusMessageListener
        {
        }
    }
}
