using System;
using System.Runtime.InteropServices;

namespace MileVo
{
    /// <summary>
    /// The kind of device a raw input report came from, with the RIM_TYPE values.
    /// </summary>
    public enum RIDeviceType
    {
        Mouse = 0,
        Keyboard = 1,
        Hid = 2
    }

    [Flags]
    public enum RIKeyboardFlags : ushort
    {
        Make = 0,
        Up = 1,
        KeyE0 = 2,
        KeyE1 = 4
    }

    /// <summary>
    /// RAWMOUSE: the button flags and data share the union that starts at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RIMouseData
    {
        [FieldOffset(0)] public ushort Flags;
        [FieldOffset(4)] public uint Buttons;
        [FieldOffset(4)] public ushort ButtonFlags;
        [FieldOffset(6)] public ushort ButtonData;
        [FieldOffset(8)] public uint RawButtons;
        [FieldOffset(12)] public int LastX;
        [FieldOffset(16)] public int LastY;
        [FieldOffset(20)] public uint ExtraInformation;
    }

    /// <summary>
    /// RAWKEYBOARD, field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RIKeyboardData
    {
        public ushort ScanCode;
        public RIKeyboardFlags Flags;
        public ushort Reserved;
        public ushort VirtualKey;
        public uint Message;
        public uint ExtraInformation;
    }

    /// <summary>
    /// The fixed head of RAWHID; the report bytes that follow it are not copied.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RIHidData
    {
        public uint SizeHid;
        public uint Count;
    }

    /// <summary>
    /// What DataSource.dll performs for one button event, and hands back to RawInputCallback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct VirtualFunctionParam
    {
        public int keyId;
        public int isMake;
        public uint Vid;
        public uint Pid;
        public int functionId;
        public fixed byte param[5];
        public fixed char context[256];
    }
}
