using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Resources;

namespace DordaNex
{
    /// <summary>
    /// Tells the user which imported addresses did not answer.
    /// </summary>
    public static class ImportDevicesWarningBox
    {
        public static void Show(List<IPAddress> notFound)
        {
            ResourceManager resourceManager = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
            DigestMessageBox digest = new DigestMessageBox(resourceManager.GetString("The IP address could not be found."));
            foreach (IPAddress address in notFound)
            {
                digest.AddErrorMessage(string.Format("{0}: {1}", address, resourceManager.GetString("IP address not found")));
            }
            digest.ShowDialog();
        }
    }
}
