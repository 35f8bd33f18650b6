using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace DordaNex
{
    /// <summary>
    /// Collects error messages during a batch operation and shows them all in one message box
    /// afterwards, headed by the summary text given to the constructor.
    /// </summary>
    public class DigestMessageBox
    {
        private string m_message;
        private MessageBoxIcon m_failBoxIcon;

        private List<string> m_digestMessages = new List<string>();

        public DigestMessageBox(string message)
        {
            m_message = message;
            // Defaults to Warning, so the caption reads "Warning" when errors were collected,
            // unless the icon is changed before showing.
            m_failBoxIcon = MessageBoxIcon.Warning;
        }

        public MessageBoxIcon FailBoxIcon
        {
            get { return this.m_failBoxIcon; }
            set { this.m_failBoxIcon = value; }
        }

        public bool hasErrors
        {
            get { return m_digestMessages.Count > 0; }
        }

        public void AddErrorMessage(string message)
        {
            m_digestMessages.Add(message);
        }

        public void ShowDialog()
        {
            ResourceManager resources = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

            StringBuilder sb = new StringBuilder();

            string caption = resources.GetString("Success");
            // The default Warning icon is shown only when errors were collected; a batch without
            // errors gets the information icon. Only Warning and Error change the caption; any
            // other icon keeps the "Success" caption but is still shown as the dialog icon.
            MessageBoxIcon icon = hasErrors || m_failBoxIcon != MessageBoxIcon.Warning ? m_failBoxIcon : MessageBoxIcon.Asterisk;
            
            if (icon == MessageBoxIcon.Warning)
            {
                caption = resources.GetString("Warning");
            }
            else if (icon == MessageBoxIcon.Error)
            {
                caption = resources.GetString("Error");
            }

            sb.Append(m_message);

            // With no collected messages only the summary text is shown, without the error
            // heading.
            if (m_digestMessages.Count() > 0)
            {
                sb.Append("\n\n");
                sb.Append(resources.GetString("The following errors have occured:"));
                sb.Append("\n");

                foreach (string msg in m_digestMessages)
                {
                    sb.Append("\n");
                    sb.Append(msg);
                }
            }

            MessageBox.Show(sb.ToString(), caption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Empties the collected messages so the same instance can be reused for the next batch;
        /// the summary text and icon are kept.
        /// </summary>
        public void Clear()
        {
            m_digestMessages.Clear();
        }
    }
}
