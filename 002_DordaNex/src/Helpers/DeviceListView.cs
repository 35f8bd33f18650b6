using System.Windows.Forms;

namespace DordaNex.Helpers
{
    /// <summary>
    /// The list of devices in the main window, one DeviceListViewItem per device.
    /// </summary>
    public class DeviceListView : ListView
    {
        public DeviceListView()
        {
            FullRowSelect = true;
            HideSelection = false;
        }
    }
}
