/*
 * Shows a progress bar and a counter label side by side on a ToolStrip, hidden until Show is
 * called. Setting Progress, ProgressCount or the action text rewrites both controls together, so
 * the label reads like "Saving [10/100]..." while the bar's Maximum and Value follow the same
 * numbers.
 */
using System.Windows.Forms;

namespace DordaNex
{
    public class ActionProgress
    {
        private readonly ToolStripProgressBar m_progressBar = new ToolStripProgressBar();
        private readonly ToolStripLabel m_actionLabel = new ToolStripLabel();

        private string m_actionText;

        private int m_progress;
        private int m_progressCount;

        public int ProgressCount
        {
            get { return m_progressCount; }
            set
            {
                m_progressCount = value;
                Update();
            }
        }

        public int Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                Update();
            }
        }

        public int Width
        {
            get { return m_progressBar.Width; }
            set { m_progressBar.Width = value; }
        }

        public ActionProgress(ToolStrip parent)
        {
            Create(parent);
            m_progress = 10;
            m_progressCount = 100;
            SetActionText(null);
            Update();
        }

        public void Show()
        {
            SetVisibility(true);
        }

        public void Hide()
        {
            SetVisibility(false);
        }

        public void SetActionText(string actionText)
        {
            // The text becomes part of a format string, so it must not hold braces; null leaves
            // only " [{0}/{1}]...", shown as " [10/100]..." with the defaults.
            m_actionText = actionText + " [{0}/{1}]...";
            Update();
        }

        private void Create(ToolStrip parent)
        {
            parent.Items.Add(m_progressBar);
            parent.Items.Add(m_actionLabel);
            // AutoSize is turned off so the width set through Width is kept.
            m_progressBar.AutoSize = false;
            SetVisibility(false);
        }

        private void Update()
        {
            m_actionLabel.Text = string.Format(m_actionText, Progress, ProgressCount);
            // Maximum is set before Value so a larger count is in place first; Progress must stay
            // between 0 and ProgressCount, as the bar rejects values outside its range.
            m_progressBar.Maximum = ProgressCount;
            m_progressBar.Value = Progress;
        }

        private void SetVisibility(bool isVisible)
        {
            m_progressBar.Visible = isVisible;
            m_actionLabel.Visible = isVisible;
        }
    }
}
