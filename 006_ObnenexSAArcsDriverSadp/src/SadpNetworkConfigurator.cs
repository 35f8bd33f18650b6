/*
 * Opens a SadpWrapper session with no callback when none is marked running, sends new network
 * settings to a device identified by MAC address and password, and stops that session on Dispose
 * or finalization only if it opened it.
 */
using Obnenex.SA.ArcsDriver.Sadp;
using System;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    public class SadpNetworkConfigurator : IDisposable
    {
        bool _sadpStartedByConfigurator;

        public SadpNetworkConfigurator()
        {
            if (!SadpWrapper.Running)
            {
                SadpWrapper.Start(null, 0, System.IntPtr.Zero);
                _sadpStartedByConfigurator = true;
            }
        }

        ~SadpNetworkConfigurator()
        {
            // Starting here never sets Running, so a true value means SadpDetection has since
            // taken over the session, and it is left running.
            if (_sadpStartedByConfigurator && !SadpWrapper.Running)
            {
                SadpWrapper.Stop();
            }
        }

        /// <summary>
        /// Stops the session now, on the same terms as the finalizer.
        /// </summary>
        public void Dispose()
        {
            if (_sadpStartedByConfigurator && !SadpWrapper.Running)
            {
                SadpWrapper.Stop();
            }
            // Clearing the flag makes a second Dispose do nothing.
            _sadpStartedByConfigurator = false;
            GC.SuppressFinalize(this);
        }

        public bool SendNewNetworkSettings(SadpDevNetParam devNetParam, string macAddress, string password)
        {
            return SadpWrapper.ModifyDeviceNetParam(macAddress, password, ref devNetParam);
        }

        public uint LastSadpError()
        {
            return SadpWrapper.GetLastError();
        }
    }
}
