using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Obnenex.SA.ArcsDriver.Common
{
	public static class IPAddressHelper
	{

    private static object locker = new object();


    /// <summary>
    /// Accepts an address only if its first byte is 224 to 239 and the port parses as 0 to 65535;
    /// on failure the outputs are IPAddress.None and 0.
    /// </summary>
    public static bool CheckMulticastIPAddress(string ipAddressString, out IPAddress ipAddress, string portString, out ushort port)
    {
      //basics IP range from 224.0.0.0 up until 239.255.255.255
      ipAddress = IPAddress.None;
      port = 0;

      ushort parsedPort = 0;
      IPAddress parsedAddress;
      if (IPAddress.TryParse(ipAddressString, out parsedAddress))
      {
        //ipv4 class D range
        if ((224 <= parsedAddress.GetAddressBytes()[0]) && (240 > parsedAddress.GetAddressBytes()[0]))
        {
          if (ushort.TryParse(portString, out parsedPort))
          {
            ipAddress = parsedAddress;
            port = parsedPort;
            return true;
          }
        }
      }

      return false;
    }
		/// <summary>
		/// Determines whether [is ip in network] [the specified network ip].
		/// </summary>
		/// <param name="networkIP">The network ip.</param>
		/// <param name="netmask">The netmask.</param>
		/// <param name="ipAddress">The IP address.</param>
		/// <param name="devMask">The device mask.</param>
		/// <returns>
		///   <c>true</c> if [is ip in network] [the specified network ip]; otherwise, <c>false</c>.
		/// </returns>
    public static bool IsIPInNetwork(IPAddress networkIP, IPAddress netmask, IPAddress ipAddress, IPAddress devMask)
		{
			// A single shared lock serializes every call to this method.
			lock (locker)
			{
				bool result = false;

				try
				{
					switch (networkIP.AddressFamily)
					{
						case AddressFamily.InterNetwork:
							byte[] networkBytes = networkIP.GetAddressBytes(); //Network ip
							byte[] netmaskBytes = netmask.GetAddressBytes(); //Netmask
							byte[] ipBytes = ipAddress.GetAddressBytes();//ip
							byte[] deviceMaskBytes = devMask.GetAddressBytes(); //Device mask

							for (var i = 0; i < 4; i++)
							{
								result = ((networkBytes[i] & netmaskBytes[i]) == (ipBytes[i] & deviceMaskBytes[i]) && netmaskBytes[i] == deviceMaskBytes[i]);
								if (!result)
								{
									break;
								}
							}
							break;

						// IPv6 networks always return false.
						case AddressFamily.InterNetworkV6:

							break;
					}
				}
				catch (Exception)
				{
				}

				return result;
			}
		}

		/// <summary>
		/// Gets the net mask.
		/// </summary>
		/// <param name="networkIP">The network ip.</param>
		/// <returns></returns>
		public static IPAddress GetNetMask(IPAddress networkIP)
    {
      var result = IPAddress.Any;
      try
      {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface anyInterface in networkInterfaces)
        {
          foreach (UnicastIPAddressInformation addressInfo in anyInterface.GetIPProperties().UnicastAddresses)
          {
            if (addressInfo.Address.Equals(networkIP))
            {
              switch (networkIP.AddressFamily)
              {
                case AddressFamily.InterNetwork:
                  if (addressInfo.IPv4Mask != null)
                  {
                    return addressInfo.IPv4Mask;
                    
                  }
                  return result;
                  
                case AddressFamily.InterNetworkV6:
                  return result;
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return result;
    }
	}
}
