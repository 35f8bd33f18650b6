using System;

namespace DordaNex
{
    /// <summary>
    /// EventArgs for basic settings go to next device event.
    /// Contains basic settings device
    /// </summary>
    public class BasicSettingsEventArgs : EventArgs
    {
        public Device Device { get; private set; }

        public BasicSettingsEventArgs(Device device)
        {
            Device = device;
        }
    }
}
