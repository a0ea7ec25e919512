/*
 * These tests check the main window at start-up: its title, the four top menus, a Tests menu that
 * matches the list built by a Test object, and the status line. That status reads "No device
 * selected" when a radio is present and "No devices found" when none is.
 */
using System.Linq;
using Xunit;

namespace PelnoLor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMenusTheTestsAndNoDeviceSelected()
        {
            using (Bench B = new Bench("r0"))
            {
                Assert.Equal("MIREVEL Wireless Diagnostics", B.Window.Text);
                Assert.Equal(new[] { "&Devices", "&Tests", "&Utilities", "&Help" },
                             B.Window.MainMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text));
                // A separate Test built on the window handle gives the expected test names and
                // order, and is disposed right after.
                using (Test Listed = new Test(B.Window.Handle))
                    Assert.Equal(Listed.m_TestList.Select(t => t.TestName), B.Items("Tests").Select(i => i.Text));
                // The Tests menu holds 16 entries.
                Assert.Equal(16, B.Items("Tests").Count);
                Assert.Equal("Device Status: No device selected", B.Status);
            }
        }

        [Fact]
        public void StartWithNoRadioSaysNoDevicesFound()
        {
            using (Bench B = new Bench())
            {
                Assert.Equal("Device Status: No devices found", B.Status);
                Assert.Empty(B.Items("Devices"));
            }
        }
    }
}
