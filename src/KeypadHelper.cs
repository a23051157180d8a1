/*
 * Reports whether a keypad is attached by asking the shared CIP proxy for its keypad list.
 */
using Torrimex.Cip.RemotingInterfaces;

namespace Torrimex.Navsuite.HardwareServiceInterface
{
    public class KeypadHelper
    {
        public static bool KeypadAttached
        {
            get
            {
                CipProxy controller = HardwareServiceHelper.CipController;
                if (controller == null)
                {
                    return false;
                }

                // Any exception from the remote call counts as no keypad. On P38 the empty keypad
                // list also gives false.
                try { return controller.GetKeypads().Length != 0; }
                catch { return false; }
            }
        }
    }
}
