/*
 * These tests check how the Devices menu and the status line track radios as they are plugged and
 * unplugged. They also check how DevList names, removes and indexes devices. Each Bench test
 * starts with the named radios present and disposes the Bench when it ends. The last test uses
 * DevList directly, without a window.
 */
using System.Linq;
using Xunit;

namespace PelnoLor.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DevicesMenuListsTheRadiosAndChoosingOneSelectsIt()
        {
            using (Bench B = new Bench("r0", "r1"))
            {
                // Menu order is not asserted, so both sides are sorted before comparing. Radio r0
                // shows up as MELRORIAUsb0, and so on.
                Assert.Equal(new[] { "MELRORIAUsb0", "MELRORIAUsb1" }, B.Items("Devices").Select(i => i.Text).OrderBy(n => n));

                B.Choose("Devices", "MELRORIAUsb1");

                Assert.Equal("Device Status: MELRORIAUsb1 selected", B.Status);
            }
        }

        [Fact]
        public void PluggingAndUnpluggingFollowsTheRadios()
        {
            using (Bench B = new Bench())
            {
                Assert.Equal("Device Status: No devices found", B.Status);

                B.Plug("r0");
                // Plugging happens asynchronously, so every check that follows a plug or unplug
                // polls with WaitFor. The current status is passed as the failure message.
                Assert.True(B.WaitFor(() => B.Status == "Device Status: No device selected"), B.Status);
                B.Plug("r1");
                Assert.True(B.WaitFor(() => B.Items("Devices").Count == 2));
                Assert.Equal(new[] { "MELRORIAUsb0", "MELRORIAUsb1" }, B.Items("Devices").Select(i => i.Text).OrderBy(n => n));

                B.Choose("Devices", "MELRORIAUsb0");
                Assert.Equal("Device Status: MELRORIAUsb0 selected", B.Status);
                B.Unplug("r0");
                // Removing the selected radio reports that radio by name, and the other radio
                // stays listed.
                Assert.True(B.WaitFor(() => B.Status == "Device Status: MELRORIAUsb0 has been removed from the system."), B.Status);
                Assert.Equal(new[] { "MELRORIAUsb1" }, B.Items("Devices").Select(i => i.Text));

                B.Unplug("r1");
                Assert.True(B.WaitFor(() => B.Status == "Device Status: No devices found"), B.Status);
                Assert.Empty(B.Items("Devices"));

                B.Plug("r2");
                Assert.True(B.WaitFor(() => B.Items("Devices").Count == 1));
                // After the list empties, a radio plugged in as r2 is still named MELRORIAUsb2.
                B.Choose("Devices", "MELRORIAUsb2");
                Assert.Equal("Device Status: MELRORIAUsb2 selected", B.Status);
            }
        }

        [Fact]
        public void DevListNeverReusesANameAndRefusesWhatItDoesNotHold()
        {
            // Bare USBDevice objects with plain paths are enough here, because only the list's
            // bookkeeping is exercised.
            DevList List = new DevList();
            USBDevice First = new USBDevice("a"), Second = new USBDevice("b"), Third = new USBDevice("c");
            List.AddDevice(First);
            List.AddDevice(Second);

            Assert.True(List.DeleteDevice(First));
            // A second delete of the same device returns false rather than throwing.
            Assert.False(List.DeleteDevice(First));
            List.AddDevice(Third);

            // Third is named MELRORIAUsb2 even though Usb0 was freed, so names follow the number
            // of additions and are not reused. Only Second and Third remain, so index 1 is Third.
            Assert.Equal("MELRORIAUsb2", Third.m_DeviceName);
            Assert.Equal(2, List.DeviceCount());
            USBDevice Found;
            Assert.False(List.GetDeviceByIndex(-1, out Found));
            // Valid indexes run from 0 to DeviceCount() - 1, and both ends outside that range are
            // refused.
            Assert.False(List.GetDeviceByIndex(List.DeviceCount(), out Found));
            Assert.True(List.GetDeviceByIndex(1, out Found));
            Assert.Same(Third, Found);
        }
    }
}
