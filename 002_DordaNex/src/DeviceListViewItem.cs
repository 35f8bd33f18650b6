/*
 * Builds one list-view row for a Device, with one cell per ColumnIndex value in that order, shows
 * the IP address cell as underlined dark blue text, and keeps the device so GetDevice can return
 * it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DordaNex
{
    public class DeviceListViewItem : ListViewItem
    {
        /// <summary>
        /// Values must match the order in which the constructor adds subitems; Max is one past the
        /// last column.
        /// </summary>
        public enum ColumnIndex
        {
            Model = 0,
            IpAddress,
            NetMask,
            UnitName,
            MacAddress,
            Gateway,
            FwVersion,
            SerialNo,
            SlotNo,
            Max,
        };

        private Device m_device;

        public DeviceListViewItem(Device device, Font ipAddressFont)
        {
            m_device = device;

            // Without this, the IP cell's own font and color would be overridden by the row style.
            UseItemStyleForSubItems = false;

            this.Text = device.DeviceModel;
            SubItems.Add( device.IPAddress.ToString() );
            SubItems.Add( device.SubnetMask.ToString() );
            SubItems.Add( device.DeviceName );
            SubItems.Add( device.MACAddress );
            SubItems.Add(device.Gateway.ToString());
            SubItems.Add( device.FirmwareVersion );
            SubItems.Add(device.SerialNumber);
            SubItems.Add(device.SlotPosition);

            // Adds underline to the cell's current style, so Bold becomes Bold plus Underline,
            // applied to ipAddressFont.
            FontStyle fontStyle = SubItems[(int)ColumnIndex.IpAddress].Font.Style | FontStyle.Underline;
            SubItems[(int)ColumnIndex.IpAddress].Font = new Font(ipAddressFont, fontStyle);
            SubItems[(int)ColumnIndex.IpAddress].ForeColor = Color.DarkBlue;
        }

        public Device GetDevice()
        {
            return m_device;
        }
    }
}
