using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// Every dialog takes its places, sizes and captions from its .resx: without the resource the
    /// constructor throws, and a control the resource misses stays at the default place of its
    /// container, on top of another one.
    /// </summary>
    public class DialogLayoutTests
    {
        [Fact]
        public void EveryDialogIsLaidOutFromItsResources()
        {
            List<Device> devices = new List<Device>();
            Form[] forms =
            {
                new ApplicationSettingsForm(), new AssignNameToDeviceForm(), new BackupForm(null),
                new ChangeIpAddressForm(null), new CredentialsDialog(), new ImportDevicesForm(null),
                new DeviceSettingsTreeView(devices.ToArray()), new FirmwareUpgradeForm(devices),
                new SetTimeParametersForm(devices), new RestoreForm(devices, "")
            };
            foreach (Form form in forms)
            {
                using (form)
                {
                    Assert.False(string.IsNullOrEmpty(form.Text), form.Name);
                    AssertEachControlHasItsOwnPlace(form);
                }
            }
        }

        private static void AssertEachControlHasItsOwnPlace(Control parent)
        {
            List<Control> children = parent.Controls.Cast<Control>().ToList();
            foreach (Control child in children)
            {
                Assert.Single(children, other => other.Location == child.Location);
                AssertEachControlHasItsOwnPlace(child);
            }
        }
    }
}
