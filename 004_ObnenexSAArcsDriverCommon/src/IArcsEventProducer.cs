using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// A device, video input or digital input that raises events.
    /// </summary>
    public interface IArcsEventProducer
    {
        Guid ID { get; }
        ArcsDeviceBE Device { get; }
    }
}
