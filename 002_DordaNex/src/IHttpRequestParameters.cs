using System.Net;

namespace DordaNex
{
    /// <summary>
    /// What HttpApi needs to address a device: its address and credentials.
    /// </summary>
    public interface IHttpRequestParameters
    {
        IPAddress IPAddress { get; }

        string UserName { get; }

        string Password { get; }
    }
}
