/*
 * Builds a details-mode device list view with nine localized columns and keeps a list of header
 * text lengths alongside it. ConfigureColumns must run first: it adds the columns, records each
 * header's character count in the same order, and sizes every column to its header.
 * AddDeviceToListView then wraps each device in a row item that uses the view's font. The context
 * menu index map is only stored here for callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Obnenex.OM.Logging;

namespace DordaNex.Helpers
{
    class DeviceListViewManager
    {
        /// <summary>
        /// Once ConfigureColumns has run, this field holds the same ArrayList object as
        /// _columnSizes, not a copy, so a change made through either field shows in both.
        /// </summary>
        private ArrayList m_defaultColumnSizes;
        /// <summary>
        /// Header texts are looked up by key for the current UI culture. GetString returns null for
        /// a missing key, and the Length calls in ConfigureColumns would then throw.
        /// </summary>
        ResourceManager m_resourceManager = new ResourceManager("DordaNex.LocalizationStrings",
                                                                Assembly.GetExecutingAssembly());
        private DeviceListView _deviceListView = new DeviceListView();
        /// <summary>
        /// Header text lengths in characters, one entry per column, in the order the columns are
        /// added.
        /// </summary>
        private ArrayList _columnSizes = new ArrayList();
        /// <summary>
        /// Null until a caller assigns it through ContextMenuIndexes.
        /// </summary>
        private Dictionary<ContextMenus, int> _contextMenuIndexes;

        public DeviceListViewManager()
        {
        }
        public DeviceListView DeviceListView
        {
            get
            {
                return _deviceListView;
            }
        }
        public ArrayList ColumnSizes
        {
            get
            {
                return _columnSizes;
            }
        }

        public void AddDeviceToListView(Device device)
        {
            try
            {
                // Points ColumnSizes back at the list that ConfigureColumns recorded as the
                // defaults.
                _columnSizes = m_defaultColumnSizes;

                DeviceListViewItem item = new DeviceListViewItem(device, _deviceListView.Font);
                _deviceListView.Items.Add(item);
            }
            catch (Exception e)
            {
                // Any exception while creating or adding the item is logged and the device is not
                // listed.
                Log.Error("AddDeviceToListView (): An exception occured: {0}", e.Message);
            }
        }

        public void ConfigureColumns()
        {
            string columnHeaderDeviceType = m_resourceManager.GetString("Device");
            string columnHeaderName = m_resourceManager.GetString("Name");
            string columnHeaderIpAddress = m_resourceManager.GetString("IP Address");
            string columnHeaderNetmask = m_resourceManager.GetString("Netmask");
            string columnHeaderGateway = m_resourceManager.GetString("Gateway");
            string columnHeaderFirmwareVersion = m_resourceManager.GetString("FW Version");
            string columnHeaderSerialNumber = m_resourceManager.GetString("Serial no.");
            string columnHeaderSlotNumber = m_resourceManager.GetString("Slot");
            string columnHeaderMacAddress = m_resourceManager.GetString("MAC");

            // A width of -1 asks the list view to fit each column to its widest item; the
            // header-size autosizing below replaces these widths.
            int defaultColumnWidth = -1;

            // BeginUpdate holds off redrawing until EndUpdate, so the nine column additions and
            // resizes cause a single repaint.
            _deviceListView.BeginUpdate();
            _deviceListView.View = View.Details;

            // Columns appear as Device, IP Address, Netmask, Name, MAC, Gateway, FW Version,
            // Serial no., Slot. Each header length is appended right after its column, so index i
            // in ColumnSizes matches column i. A second call appends nine more columns and nine
            // more lengths.
            _deviceListView.Columns.Add(columnHeaderDeviceType, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderDeviceType.Length);

            _deviceListView.Columns.Add(columnHeaderIpAddress, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderIpAddress.Length);

            _deviceListView.Columns.Add(columnHeaderNetmask, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderNetmask.Length);

            _deviceListView.Columns.Add(columnHeaderName, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderName.Length);

            _deviceListView.Columns.Add(columnHeaderMacAddress, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderMacAddress.Length);

            _deviceListView.Columns.Add(columnHeaderGateway, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderGateway.Length);

            _deviceListView.Columns.Add(columnHeaderFirmwareVersion, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderFirmwareVersion.Length);

            _deviceListView.Columns.Add(columnHeaderSerialNumber, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderSerialNumber.Length);

            _deviceListView.Columns.Add(columnHeaderSlotNumber, defaultColumnWidth, HorizontalAlignment.Left);
            _columnSizes.Add(columnHeaderSlotNumber.Length);

            // Stores the reference rather than a copy, so later additions to _columnSizes also
            // appear in the defaults.
            m_defaultColumnSizes = _columnSizes;

            for (int i = 0; i < _deviceListView.Columns.Count; i++)
            {
                // Each column is sized to fit its header text, replacing the -1 widths set above.
                _deviceListView.Columns[i].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            }

            _deviceListView.EndUpdate();
        }

        public Dictionary<ContextMenus, int> ContextMenuIndexes
        {
            get
            {
                return _contextMenuIndexes;
            }
            set
            {
                _contextMenuIndexes = value;
            }
        }
    }
}
