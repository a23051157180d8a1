// Example: a Navsuite application reading the controller through the hardware service.
// Usage: mono Example.exe [screen backlight level]
using System;
using Torrimex.Cip.RemotingInterfaces;
using Torrimex.Navsuite.HardwareServiceInterface;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Reads through the controller proxy in a fixed order: a null proxy stops the program
        /// before any controller call, and a bad argument throws only after the readings are
        /// printed.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine("Hardware service running: " + HardwareServiceHelper.HardwareServiceRunning);
            Console.WriteLine("Keypad attached: " + KeypadHelper.KeypadAttached);

            CipProxy controller = HardwareServiceHelper.CipController;
            if (controller == null)
            {
                Console.WriteLine("The controller cannot be reached.");
                return;
            }

            controller.GetPCFirmwareVersion(out string firmwareVersion, out string deviceType);
            Console.WriteLine("Firmware: " + firmwareVersion + " (" + deviceType + ")");
            Console.WriteLine("PSU temperature: " + controller.GetTemperature().PsuTemperature);
            Voltage voltage = controller.GetVoltage();
            // The fields hold whole hundredths of a volt, so a 5.07 V rail prints as 507.
            Console.WriteLine("Voltages (hundredths of a volt): 3.3 V " + voltage.V33 + ", 5 V " + voltage.V5 + ", 9 V " + voltage.V9 + ", in " + voltage.Vin);
            if (args.Length > 0)
            {
                // Only the first argument is used; text that is not a number from 0 to 255 throws,
                // and the program ends before the read-back.
                controller.SetScreenBacklightLevel(byte.Parse(args[0]));
            }
            // On the P38 the tests expect a level above 0 to read back one higher, capped at 100.
            Console.WriteLine("Screen backlight level: " + controller.GetScreenBacklightLevel());

            // The tests show this starts only the services the settings enable and leaves running
            // ones alone.
            HardwareServiceHelper.StartVnibServices();
            Console.WriteLine("VNIB services started.");
        }
    }
}
