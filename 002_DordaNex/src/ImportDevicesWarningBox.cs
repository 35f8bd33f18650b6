using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// Tells the user which addresses of an import never answered. They are already in the device
    /// list as bare entries when this is shown.
    /// </summary>
    public static class ImportDevicesWarningBox
    {
        /// <summary>
        /// Shows one warning that lists every address not found, one per line.
        /// </summary>
        /// <param name="notFound">The addresses that did not answer the import scan.</param>
        public static void Show(List<IPAddress> notFound)
        {
            ResourceManager resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

            StringBuilder message = new StringBuilder(resource.GetString("The IP address could not be found."));
            message.Append("\n");
            foreach (IPAddress address in notFound)
            {
                message.Append("\n");
                message.Append(address);
            }

            MessageBox.Show(message.ToString(), resource.GetString("IP address not found"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
