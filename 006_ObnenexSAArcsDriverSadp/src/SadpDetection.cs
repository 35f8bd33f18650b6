/*
 * Runs device discovery through the static SadpWrapper session and turns each native callback into
 * a DeviceDetected event. StartDetecting first stops any running session, builds the callback
 * once, starts the wrapper and stamps the start with a number from a static counter. onDeviceFind
 * then raises the event for each record the native code reports. Every instance shares one session
 * flag, so the finalizer uses the start number to leave a later instance's session alone.
 */
using System;
using System.Collections.Generic;
using Obnenex.SA.ArcsDriver.Sadp;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    public class SadpDetection
    {
        private EventHandler<SadpDeviceDetectedEventArgs> m_deviceDetected;
        private OnDeviceFind callback;
        private bool initialized = false;
        private bool started = false;
        /// <summary>
        /// Numbers the starts of all instances, so the finalizer can tell whether the shared session
        /// is still the one this instance started.
        /// </summary>
        private static int s_lastStart;
        /// <summary>
        /// Number of this instance's latest start. For example, A starts and gets 1, then B starts
        /// and gets 2, so A's finalizer sees 1 != 2 and leaves B's session running.
        /// </summary>
        private int m_start;

        public event EventHandler<SadpDeviceDetectedEventArgs> DeviceDetected
        {
            add
            {
                EventHandler<SadpDeviceDetectedEventArgs> current;
                EventHandler<SadpDeviceDetectedEventArgs> updated;

                // Lock-free add: the loop retries until no other thread has changed the list
                // between reading it and swapping in the combined one.
                do
                {
                    current = m_deviceDetected;
                    updated = (EventHandler<SadpDeviceDetectedEventArgs>)Delegate.Combine(current, value);
                }
                while (current != System.Threading.Interlocked.CompareExchange<EventHandler<SadpDeviceDetectedEventArgs>>(ref m_deviceDetected, updated, current));
            }
            remove
            {
                EventHandler<SadpDeviceDetectedEventArgs> current;
                EventHandler<SadpDeviceDetectedEventArgs> updated;
                do
                {
                    current = m_deviceDetected;
                    updated = (EventHandler<SadpDeviceDetectedEventArgs>)Delegate.Remove(current, value);
                }
                while (current != System.Threading.Interlocked.CompareExchange<EventHandler<SadpDeviceDetectedEventArgs>>(ref m_deviceDetected, updated, current));
            }
        }

        /// <summary>
        /// The finalizer clears the callback and stops the shared wrapper only if this instance's
        /// detection is still running and no other instance started one since, so a detection
        /// started later by another instance goes on.
        /// </summary>
        ~SadpDetection()
        {
            callback = null;
            if (started && m_start == s_lastStart)
            {
                StopDetecting();
            }
        }

        public void StartDetecting()
        {
            // Running is shared, so this also ends a session started by another instance before a
            // new one starts.
            StopDetecting();

            if (false == initialized)
            {
                Initialize();
            }

            // The callback field keeps the delegate reachable while this instance lives, because
            // native code holds only a raw function pointer to it.
            SadpWrapper.Start(callback, 0, System.IntPtr.Zero);
            SadpWrapper.Running = true;
            started = true;
            m_start = ++s_lastStart;
        }

        public void StopDetecting()
        {
            if (SadpWrapper.Running)
            {
                SadpWrapper.Stop();
                SadpWrapper.Running = false;
            }
            started = false;
        }

        private void onDeviceFind(DeviceInfo device, IntPtr userData)
        {
            // The local copy means a concurrent remove cannot null the field between the check and
            // the call.
            EventHandler<SadpDeviceDetectedEventArgs> handler = m_deviceDetected;
            if (null != handler)
            {
                SadpDeviceDetectedEventArgs eventArgs = new SadpDeviceDetectedEventArgs(device);
                handler(this, eventArgs);
            }
        }

        private void Initialize()
        {
            callback = new OnDeviceFind(onDeviceFind);
            SadpWrapper.SetLogToFile(3, "c:\\test", 0);
            this.initialized = true;
        }
    }
}
