using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MileVo
{
    /// <summary>
    /// Device plug and unplug notifications for the HID interface class, and the VID/PID read from
    /// a device path.
    /// </summary>
    public static class UsbHidCtrl
    {
        public static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// The handle RegisterDevNotification got, released again by UnregisterDevNotification.
        /// </summary>
        private static IntPtr notificationHandle = IntPtr.Zero;

        /// <summary>
        /// The WM_DEVICECHANGE events (wparam) and the device types (dbch_devicetype) used here.
        /// </summary>
        public enum DBT
        {
            DEVICEARRIVAL = 0x8000,
            DEVICEREMOVECOMPLETE = 0x8004,
            DEVTYP_DEVICEINTERFACE = 5,
            DEVTYP_HANDLE = 6
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        /// <summary>
        /// dbcc_name is only the first character; the null-terminated path goes on past the end of
        /// the struct, and GetDevPath reads it from there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public unsafe struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public fixed char dbcc_name[1];
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// Asks for WM_DEVICECHANGE messages to hwnd when a device of the interface class arrives or
        /// is removed.
        /// </summary>
        public static void RegisterDevNotification(IntPtr hwnd, Guid classGuid)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
            filter.dbcc_devicetype = (int)DBT.DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = classGuid;
            notificationHandle = RegisterDeviceNotification(hwnd, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public static void UnregisterDevNotification(IntPtr hwnd)
        {
            UnregisterDeviceNotification(notificationHandle);
        }

        public static unsafe string GetDevPath(DEV_BROADCAST_DEVICEINTERFACE* d)
        {
            return new string(d->dbcc_name);
        }

        public static uint GetUSBVid(string devPath)
        {
            return GetHex(devPath, @"VID_([0-9A-F]{4})");
        }

        public static uint GetUSBPid(string devPath)
        {
            return GetHex(devPath, @"PID_([0-9A-F]{4})");
        }

        /// <summary>
        /// A VID or PID of 0 means the USB pattern was not found in the path, so the Bluetooth
        /// form is tried instead.
        /// </summary>
        public static void GetVidPid(string devPath, out uint vid, out uint pid)
        {
            vid = GetUSBVid(devPath);
            if (vid == 0)
            {
                vid = GetBTVid(devPath);
            }
            pid = GetUSBPid(devPath);
            if (pid == 0)
            {
                pid = GetBTPid(devPath);
            }
        }

        /// <summary>
        /// Classic Bluetooth paths carry "VID&amp;0002xxxx" and Bluetooth LE paths "VID&amp;02xxxx".
        /// </summary>
        public static uint GetBTVid(string devPath)
        {
            return GetHex(devPath, @"VID&(?:0002|02)([0-9A-F]{4})");
        }

        public static uint GetBTPid(string devPath)
        {
            return GetHex(devPath, @"PID&([0-9A-F]{4})");
        }

        /// <summary>
        /// The first group of the pattern read as hex, or 0 where the pattern is absent.
        /// </summary>
        private static uint GetHex(string devPath, string pattern)
        {
            Match m = Regex.Match(devPath, pattern, RegexOptions.IgnoreCase);
            return m.Success ? Convert.ToUInt32(m.Groups[1].Value, 16) : 0;
        }
    }
}
