/*
 * Drives UsbHidPort without real hardware by feeding it window messages by hand, checking that
 * general arrival and removal notices raise their events while the specified device stays absent.
 */
using System;
using UsbLibrary;
using Xunit;

namespace ChargeMaster.Tests
{
    public class UsbPortTests
    {
        [Fact]
        public void DeviceNoticesRaiseTheirEventsWhileTheChargerIsAbsent()
        {
            // Set up as MainWindow.2 does; no HID device is present on the test machines.
            UsbHidPort usb = new UsbHidPort() { ProductId = 1, VendorId = 0 };
            int specifiedArrived = 0, arrived = 0, removed = 0;
            usb.OnSpecifiedDeviceArrived += (s, e) => specifiedArrived++;
            usb.OnDeviceArrived += (s, e) => arrived++;
            usb.OnDeviceRemoved += (s, e) => removed++;

            usb.CheckDevicePresent();
            Assert.Null(usb.SpecifiedDevice);
            Assert.Equal(0, specifiedArrived);

            usb.ParseMessages(0x0219, new IntPtr(0x8000));   // WM_DEVICECHANGE, DBT_DEVICEARRIVAL
            Assert.Equal(1, arrived);
            Assert.Equal(0, specifiedArrived);
            Assert.Null(usb.SpecifiedDevice);

            usb.ParseMessages(0x0219, new IntPtr(0x8004));   // DBT_DEVICEREMOVECOMPLETE
            Assert.Equal(1, removed);

            // Neither a different message number nor a different device change code may raise any
            // event, so the counters must still read as they were after the first two notices.
            usb.ParseMessages(0x0200, new IntPtr(0x8000));   // another window message
            usb.ParseMessages(0x0219, new IntPtr(0x0007));   // another device change
            Assert.Equal(new[] { 0, 1, 1 }, new[] { specifiedArrived, arrived, removed });
        }
    }
}
