#region using

using System;
using System.Windows.Forms;

#endregion

namespace DordaNex
{
    public partial class ImportDevicesForm : Form
    {
        // ReSharper disable once InconsistentNaming
        private ImportDevicesFormUPC m_upc;

        public ImportDevicesForm(ImportDevicesFormUPC upc)
        {
            InitializeComponent();

            // Both import handlers call through this, so it must not be null.
            m_upc = upc;
        }

        #region UIEventHandlers

        /// <summary>
        ///     Closes the Form when the close butten is clicked
        /// </summary>
        /// <param name="sender">The object that invokes the function</param>
        /// <param name="e">The Event Args</param>
        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     Manual scan with one IP Address
        /// </summary>
        /// <param name="sender">The object that invokes the function</param>
        /// <param name="e">The Event Args</param>
        private void OnManualScanButtonClick(object sender, EventArgs e)
        {
            // Both radio buttons share the table layout, so checking one clears the other and the
            // selection follows the source used.
            m_manualRadioButton.Checked = true;

            // The dialog closes after this call whatever it does; only an exception from
            // ImportSingleDevice keeps it open.
            m_upc.ImportSingleDevice(m_ipAddressControl.IPAddress);

            Close();
        }

        /// <summary>
        ///     Opens a fileBrowser and sets m_filenameTextBox to the selected file
        /// </summary>
        /// <param name="sender">The object that invokes the function</param>
        /// <param name="e">The Event Args</param>
        private void OnBrowseButtonClick(object sender, EventArgs e)
        {
            m_importFromFileRadioButton.Checked = true;

            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = @"Text Files (*.txt)|*.txt|All Files (*.*)|*.*";

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    m_filenameTextBox.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        ///     Imports the devices from a file
        /// </summary>
        /// <param name="sender">The object that invokes the function</param>
        /// <param name="e">The Event Args</param>
        private void OnImportIpListScanButtonClick(object sender, EventArgs e)
        {
            m_importFromFileRadioButton.Checked = true;

            // Get the filename from m_filenameTextBox
            string path = m_filenameTextBox.Text;

            // Import the devices from the file
            if (m_upc.ImportDevicesFromFile(path))
            {
                // Closes only on a successful import, so after a failure the dialog stays open
                // with the path kept for another try.
                Close();
            }
        }

        private void OnFilenameEnter(object sender, EventArgs e)
        {
            // Focus entering the file name box selects the file option.
            m_importFromFileRadioButton.Checked = true;
        }

        private void OnIpAddressEnter(object sender, EventArgs e)
        {
            m_manualRadioButton.Checked = true;
        }

        #endregion
    }
}
