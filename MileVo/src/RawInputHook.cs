/*
 * Declares the native entry points the app calls for raw input, hot keys, mouse functions, macros
 * and the application folder, all with the cdecl convention, plus RIDevice, the struct
 * ParseRawInputData fills.
 */
using System;
using System.Runtime.InteropServices;

namespace MileVo
{
    /// <summary>
    /// Marshaled by field order, private fields included; the order and sizes, including the inline
    /// 256-char DevicePath buffer, must match the native layout, so fields can't be reordered or
    /// retyped.
    /// </summary>
    public struct RIDevice
    {
        private IntPtr handle;
        public uint vid;
        public uint pid;
        public uint ver;
        public uint keyParam;
        public uint keyStatus;
        private RIDeviceType deviceType;
        public unsafe fixed char DevicePath[256];
        public RIMouseData mouseData;
        public RIKeyboardData kbData;
        public RIHidData HidData;

        public IntPtr Handle
        {
            get { return handle; }
            set { handle = value; }
        }

        public RIDeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
    }

    public class RawInputHook
    {
        /// <summary>
        /// Native code calls this with the cdecl convention. A delegate passed to
        /// SetMouseVirturalFunction must stay referenced from managed code while native code may
        /// still call it, and this static field can hold it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegate(IntPtr pParam);
        public static CallbackDelegate callbackFunc = null;
        
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the native error code after each call.
        /// </summary>
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterRawInputHook(IntPtr hWnd);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDeviceStatus(bool IsOK);
        /// <summary>
        /// By default bool arguments and returns in these declarations marshal as the 4-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ParseRawInputData(IntPtr lParam, out RIDevice device);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BlockHotKeys(IntPtr hwnd, bool block);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMouseVirturalFunction(out VirtualFunctionParam virtualFunc, CallbackDelegate pCallback);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMouseNormalFunction(int keyId, bool isMake);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExcuteMacro(int keyId, int macroId, IntPtr pMacro, int len, int times, int mode);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopExcuteMacro(int keyId);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsMacroRunning(int keyId);
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Test();
        /// <summary>
        /// InitParameters passes a 256-byte buffer with 256 as len, and reads the path back as
        /// UTF-16.
        /// </summary>
        [DllImport("DataSource.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetAppDirectory(ref IntPtr dst, ref int len);
    }
}
