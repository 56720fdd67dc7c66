using System.Windows.Forms;
using Xunit;

namespace MileVo.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Expected values are USB HID keyboard usage IDs. isE0 picks the extended variant, so
        /// Return gives 40 and, with isE0, 88. Left and right Shift get different usages but the
        /// same name.
        /// </summary>
        [Theory]
        [InlineData(Keys.A, false, 4, "A")]
        [InlineData(Keys.D1, false, 30, "1")]
        [InlineData(Keys.D0, false, 39, "0")]
        [InlineData(Keys.Return, false, 40, "Enter")]
        [InlineData(Keys.Return, true, 88, "Num Enter")]
        [InlineData(Keys.LControlKey, false, 224, "Ctrl")]
        [InlineData(Keys.LShiftKey, false, 225, "Shift")]
        [InlineData(Keys.RShiftKey, false, 229, "Shift")]
        [InlineData(Keys.RMenu, true, 230, "Alt")]
        [InlineData(Keys.RWin, false, 231, "Win")]
        public void KeyMapsToUsageAndBackToName(Keys key, bool isE0, int usage, string name)
        {
            int usageId = 0;
            KeysOperator.VirtualKeyToUsageId(key, ref usageId, isE0);
            Assert.Equal(usage, usageId);
            Assert.Equal(name, KeysOperator.GetKeyString((byte)usageId));
        }

        [Fact]
        public void UnknownKeyGivesNoUsageAndNoName()
        {
            int usageId = 0;
            // LButton is a mouse button, so usageId keeps its starting 0, and usage 0 has an empty
            // name.
            KeysOperator.VirtualKeyToUsageId(Keys.LButton, ref usageId, false);
            Assert.Equal(0, usageId);
            Assert.Equal("", KeysOperator.GetKeyString(0));
        }

        /// <summary>
        /// Each path fills either the USB pair or the BT pair, and a non-HID path gives all zeros.
        /// In BT paths only the last four hex digits of the VID field count: "0002260d" gives
        /// 0x260D.
        /// </summary>
        [Theory]
        [InlineData(@"\\?\HID#VID_260D&PID_1068&MI_00#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}", 0x260Du, 0x1068u, 0u, 0u)]
        [InlineData(@"\\?\hid#{00001124-0000-1000-8000-00805f9b34fb}_vid&0002260d_pid&1069#8&2b&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}", 0u, 0u, 0x260Du, 0x1069u)]
        [InlineData(@"\\?\HID#{00001812-0000-1000-8000-00805f9b34fb}_Dev_VID&02260d_PID&106a_REV&0001#9&3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}", 0u, 0u, 0x260Du, 0x106Au)]
        [InlineData(@"\\?\ACPI#PNP0303#4&1d8c9a2f&0#{884b96c3-56ef-11d1-bc8c-00a0c91405dd}", 0u, 0u, 0u, 0u)]
        public void ReadsVidPidFromDevicePath(string path, uint usbVid, uint usbPid, uint btVid, uint btPid)
        {
            Assert.Equal(usbVid, UsbHidCtrl.GetUSBVid(path));
            Assert.Equal(usbPid, UsbHidCtrl.GetUSBPid(path));
            Assert.Equal(btVid, UsbHidCtrl.GetBTVid(path));
            Assert.Equal(btPid, UsbHidCtrl.GetBTPid(path));
        }
    }
}
