namespace Obnenex.SA.ArcsDriver.Common
{
  /// <summary>
  /// Describes one physical video output of a device, keyed by device ID and output number.
  /// </summary>
  public class ArcsVideoOutputBE
  {
    #region properties

    public string Name { get; set; }

    public System.Guid DeviceID { get; private set; }

    public int PhysicalOutput { get; private set; }

    #endregion

    #region ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcsVideoOutputBE"/> class.
    /// </summary>
    /// <param name="deviceID">The device ID.</param>
    /// <param name="physicalOutput">The physical output.</param>
    public ArcsVideoOutputBE(System.Guid deviceID, int physicalOutput)
    {
      // Name starts as an empty string rather than null so callers can use it without a null
      // check.
      Name = string.Empty;
      DeviceID = deviceID;
      PhysicalOutput = physicalOutput;
    }

    #endregion
  }
}
