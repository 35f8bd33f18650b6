using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DordaNex.Tests
{
    /// <summary>
    /// Makes the calling thread the window's thread. Mono's WindowsFormsSynchronizationContext
    /// posts through one control, made on the first thread that used Windows Forms (another
    /// test's, maybe): it is made again on this thread.
    /// </summary>
    static class WindowsFormsContext
    {
        public static void UseThisThread()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Control poster = new Control();
            poster.CreateControl();
            typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, poster);
        }
    }
}
