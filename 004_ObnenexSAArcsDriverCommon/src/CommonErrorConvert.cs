/*
 * Maps a device-call exception to an ArcsErrorCode: HTTP 401 gives UNAUTHORIZED, HTTP 404 gives
 * INCOMPATIBLE_DEVICE, and a connect failure with no HTTP response gives NOT_REACHABLE.
 */
using System;




namespace Obnenex.SA.ArcsDriver.Common
{
  public static class CommonErrorConvert
  {
    public static ArcsErrorCode Convert(Exception e, IArcsLogging log, ArcsDeviceBE device)
    {
      if (e is System.Net.WebException)
      {
        var webEx = e as System.Net.WebException;

        if (webEx.Response is System.Net.HttpWebResponse)
        {
          switch ((webEx.Response as System.Net.HttpWebResponse).StatusCode)
          {
            case System.Net.HttpStatusCode.Unauthorized:
              return ArcsErrorCode.UNAUTHORIZED;
            case System.Net.HttpStatusCode.NotFound:
              return ArcsErrorCode.INCOMPATIBLE_DEVICE;
          }
        }
        else if (System.Net.WebExceptionStatus.ConnectFailure == webEx.Status)
        {
          return ArcsErrorCode.NOT_REACHABLE;
        }
      }

      // Every other case, other HTTP statuses included, is logged with the device address and
      // rethrown rather than converted.
      log.Warning("Error in driver for device {0} with message: {1}", device.IPAddress, e.Message);

      throw e;
    }
  }
}
