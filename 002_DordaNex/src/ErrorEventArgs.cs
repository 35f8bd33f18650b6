using System;

namespace DordaNex
{
    /// <summary>
    /// EventArgs for error event message
    /// Contains Error
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorCode Error
        {
            set;
            get;
        }
        public ErrorEventArgs()
        {

        }
    }
}
