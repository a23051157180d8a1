/*
 * Gives lifecycle control over one remote controller from either the 8000i or the P38 interface
 * family. It holds exactly one of the two and sends IsRunning, Start and Stop to whichever is set.
 */
using System;
using Torrimex.Cip.RemotingInterfaces;

namespace Torrimex.Navsuite.HardwareServiceInterface
{
    public class ControllerProxy
    {
        protected Welmelio.P38.Cip.RemotingInterfaces.IController _controllerP38;
        protected Torrimex.Cip.RemotingInterfaces.IController _controller8000i;

        public ControllerProxy(Torrimex.Cip.RemotingInterfaces.IController controller8000i)
        {
            // Null is rejected here, which is what lets the members below use the 8000i field
            // whenever the P38 field is null.
            if (controller8000i == null)
            {
                throw new ArgumentNullException("controller8000i");
            }
            _controllerP38 = null;
            _controller8000i = controller8000i;
        }

        public ControllerProxy(Welmelio.P38.Cip.RemotingInterfaces.IController controllerP38)
        {
            if (controllerP38 == null)
            {
                throw new ArgumentNullException("controllerP38");
            }
            _controllerP38 = controllerP38;
            _controller8000i = null;
        }

        public bool IsRunning
        {
            get
            {
                // P38 is tested first. Because exactly one field is always set, the else branch
                // never sees null.
                if (_controllerP38 != null)
                    return _controllerP38.IsRunning;
                else
                    return _controller8000i.IsRunning;
            }
        }

        public void Start()
        {
            if (_controllerP38 != null)
                _controllerP38.Start();
            else
                _controller8000i.Start();
        }

        public void Stop()
        {
            if (_controllerP38 != null)
                _controllerP38.Stop();
            else
                _controller8000i.Stop();
        }
    }
}
