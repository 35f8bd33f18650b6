using System;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// Shows the wait cursor in the whole application until disposed. Dispose may be called more
    /// than once.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private bool m_disposed;

        public WaitCursor()
        {
            Application.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                m_disposed = true;
                Application.UseWaitCursor = false;
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
