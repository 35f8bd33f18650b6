using System;
using System.Net;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    /// <summary>
    /// Credentials for a device URI, for the schemes devices challenge with.
    /// </summary>
    public static class CredentialCacheProvider
    {
        public static CredentialCache CreateCredentialCache(Uri uri, string userName, string password)
        {
            NetworkCredential credential = new NetworkCredential(userName, password);
            CredentialCache cache = new CredentialCache();
            Uri root = new Uri(uri.GetLeftPart(UriPartial.Authority));
            cache.Add(root, "Basic", credential);
            cache.Add(root, "Digest", credential);
            return cache;
        }
    }
}
