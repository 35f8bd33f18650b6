// Stand-in for IPAddressControlLib.IPAddressControl (not product code): the third-party IP-address
// box is not served, so this TextBox-based control offers only the members the dialogs use.
using System.Net;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    /// <summary>
    /// A text box that holds one dotted IPv4 address.
    /// </summary>
    public class IPAddressControl : TextBox
    {
        /// <summary>
        /// Whether Tab moves between the parts of the address; the plain text box has one part, so it is kept only.
        /// </summary>
        public bool AllowInternalTab { get; set; }

        /// <summary>
        /// Whether the height follows the font, as a single-line text box does.
        /// </summary>
        public bool AutoHeight
        {
            get { return AutoSize; }
            set { AutoSize = value; }
        }

        /// <summary>
        /// The address typed in the box; IPAddress.Any when the text is no valid address.
        /// </summary>
        public IPAddress IPAddress
        {
            get
            {
                IPAddress address;
                if (IPAddress.TryParse(Text.Trim(), out address))
                {
                    return address;
                }
                return IPAddress.Any;
            }
        }
    }
}
