namespace Obnenex.SA.ArcsDriver.Common
{
  /// <summary>
  /// Wraps one video input with its owning device so it can act as an event producer; its ID is the
  /// video input's ID, so VideoInput must be set before ID is read.
  /// </summary>
  public class ArcsEventProducerVideoInput : IArcsEventProducer
  {
   #region properties

    public ArcsVideoInputBE VideoInput { get; private set; }

    public ArcsDeviceBE Device { get; private set; }

    #endregion

    #region ctor
    /// <summary>
    /// Stores the video input and the device it belongs to.
    /// </summary>
    /// <param name="input">The video input.</param>
    /// <param name="device">The device.</param>
    public ArcsEventProducerVideoInput(ArcsVideoInputBE input, ArcsDeviceBE device)
    {
      VideoInput = input;
      Device = device;
    }
    #endregion

    #region Propertys

    /// <summary>
    /// Gets the ID of the video input.
    /// </summary>
    public System.Guid ID { get { return VideoInput.ID; } }

    #endregion
  }
}
