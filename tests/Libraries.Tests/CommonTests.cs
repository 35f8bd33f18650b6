/*
 * Checks three helpers from the driver's common library: enum-to-text conversion, IPv4 multicast
 * and subnet tests, and the mapping of exceptions to device error codes. Each fact calls the
 * static helpers directly and asserts on their results or out parameters.
 */
using System;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

namespace Libraries.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EnumConvertReadsTheResourceOrFallsBackToTheName()
        {
            // The expected text differs from the member name, so it comes from a lookup, while Cgi
            // comes back unchanged as its own name.
            Assert.Equal("H.264", EnumConvert.ToHumanReadable(ArcsVideoMediaSubType.H264));
            Assert.Equal("Cgi", EnumConvert.ToHumanReadable(ArcsConnectionType.Cgi));
        }

        [Fact]
        public void IPAddressHelperChecksMulticastAndNetworks()
        {
            IPAddress address;
            ushort port;
            Assert.True(IPAddressHelper.CheckMulticastIPAddress("239.255.255.250", out address, "1900", out port));
            Assert.Equal(IPAddress.Parse("239.255.255.250"), address);
            Assert.Equal(1900, port);
            Assert.False(IPAddressHelper.CheckMulticastIPAddress("192.168.1.10", out address, "1900", out port));
            // A rejected address still sets the out value, to IPAddress.None.
            Assert.Equal(IPAddress.None, address);

            var mask = IPAddress.Parse("255.255.255.0");
            Assert.True(IPAddressHelper.IsIPInNetwork(IPAddress.Parse("10.1.2.1"), mask, IPAddress.Parse("10.1.2.77"), mask));
            Assert.False(IPAddressHelper.IsIPInNetwork(IPAddress.Parse("10.1.2.1"), mask, IPAddress.Parse("10.1.3.77"), mask));

            Assert.Equal(IPAddress.Parse("255.255.255.0"), IPAddressHelper.GetNetMask(IPAddress.Parse("127.0.0.1")));
        }

        [Fact]
        public void CommonErrorConvertMapsAFailedConnectionAndRethrowsTheRest()
        {
            var device = new ArcsDeviceBE(Guid.NewGuid());
            Assert.Equal(ArcsErrorCode.NOT_REACHABLE,
                CommonErrorConvert.Convert(new WebException("refused", WebExceptionStatus.ConnectFailure), new ArcsLogging(), device));

            var other = new InvalidOperationException("other");
            // Exceptions other than the mapped WebException are rethrown as the same instance, not
            // wrapped.
            Assert.Same(other, Assert.Throws<InvalidOperationException>(() => CommonErrorConvert.Convert(other, new ArcsLogging(), device)));
        }
    }
}
