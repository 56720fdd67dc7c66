/* Stand-in for the vendor's native input library DataSource.dll, which cannot be had.
 * Only the functions that MileVo/src/RawInputHook.cs imports and the app calls are here.
 * Real:  GetAppDirectory, RegisterRawInputHook, ParseRawInputData.
 * Plain: SetDeviceStatus, BlockHotKeys (keep their flag only), SetMouseVirturalFunction
 *        (hands ProfileUp/ProfileDown presses to the callback, injects nothing),
 *        SetMouseNormalFunction, Test (do nothing).
 * Build: x86_64-w64-mingw32-gcc -Wall -O2 -shared -o DataSource.dll DataSource.c -luser32 */
#include <windows.h>
#include <stddef.h>
#include <wchar.h>

#define API __declspec(dllexport)

typedef struct { /* RIDevice in RawInputHook.cs */
    HANDLE handle;
    UINT vid, pid, ver, keyParam, keyStatus;
    int deviceType; /* 0 mouse, 1 keyboard, 2 hid */
    WCHAR DevicePath[256];
    RAWMOUSE mouseData;
    RAWKEYBOARD kbData;
    struct { DWORD dwSizeHid, dwCount; } HidData;
} RIDevice;

typedef struct { /* VirtualFunctionParam in RawInputData.cs */
    int keyId, isMake;
    UINT Vid, Pid;
    int functionId;
    BYTE param[5];
    WCHAR context[256];
} VirtualFunctionParam;

_Static_assert(offsetof(RIDevice, vid) == 8 && offsetof(RIDevice, keyStatus) == 24, "RIDevice");
_Static_assert(offsetof(RIDevice, deviceType) == 28 && offsetof(RIDevice, DevicePath) == 32, "RIDevice");
_Static_assert(offsetof(RIDevice, mouseData) == 544 && sizeof(RAWMOUSE) == 24, "RIDevice");
_Static_assert(offsetof(RIDevice, kbData) == 568 && sizeof(RAWKEYBOARD) == 16, "RIDevice");
_Static_assert(offsetof(RIDevice, HidData) == 584 && sizeof(RIDevice) == 592, "RIDevice");
_Static_assert(offsetof(VirtualFunctionParam, functionId) == 16, "VirtualFunctionParam");
_Static_assert(offsetof(VirtualFunctionParam, param) == 20, "VirtualFunctionParam");
_Static_assert(offsetof(VirtualFunctionParam, context) == 26, "VirtualFunctionParam");
_Static_assert(sizeof(VirtualFunctionParam) == 540, "VirtualFunctionParam");

enum { ProfileUp = 0x17, ProfileDown = 0x18 };

static BOOL deviceOk, hotKeysBlocked;

/* Writes the exe's directory (no trailing backslash) into the caller's buffer of *len bytes. */
API void GetAppDirectory(WCHAR **dst, int *len)
{
    static WCHAR path[32768];
    if (!dst || !*dst || !len || *len < (int)sizeof(WCHAR)) return;
    DWORD n = GetModuleFileNameW(NULL, path, 32768);
    if (n >= 32768) path[32767] = 0;
    WCHAR *slash = wcsrchr(path, L'\\');
    if (slash) *slash = 0;
    lstrcpynW(*dst, path, *len / (int)sizeof(WCHAR));
}

API void RegisterRawInputHook(HWND hwnd)
{
    RAWINPUTDEVICE rid[2] = {
        { 1, 2, RIDEV_INPUTSINK, hwnd }, /* mouse */
        { 1, 6, RIDEV_INPUTSINK, hwnd }, /* keyboard */
    };
    RegisterRawInputDevices(rid, 2, sizeof rid[0]);
}

API void SetDeviceStatus(BOOL isOk) { deviceOk = isOk; }
API void BlockHotKeys(HWND hwnd, BOOL block) { (void)hwnd; hotKeysBlocked = block; }

/* Finds key ("VID"/"PID", any case) followed by '_' or '&' and a hex run; returns its low 16 bits.
 * Covers "VID_046D", "VID&0002046d" and "VID&02046d" (the 0002/02 prefix is masked away). */
static UINT hexId(const WCHAR *s, const WCHAR *key)
{
    for (; *s; s++) {
        if (towupper(s[0]) != key[0] || towupper(s[1]) != key[1] || towupper(s[2]) != key[2] ||
            (s[3] != L'_' && s[3] != L'&') || !iswxdigit(s[4]))
            continue;
        UINT v = 0;
        for (int i = 4; i < 12 && iswxdigit(s[i]); i++)
            v = v * 16 + (iswdigit(s[i]) ? s[i] - L'0' : towupper(s[i]) - L'A' + 10);
        return v & 0xFFFF;
    }
    return 0;
}

API BOOL ParseRawInputData(LPARAM lParam, RIDevice *dev)
{
    union { RAWINPUT ri; BYTE b[1024]; } buf;
    UINT size = sizeof buf;
    if (!dev) return FALSE;
    *dev = (RIDevice){ 0 };
    if (GetRawInputData((HRAWINPUT)lParam, RID_INPUT, &buf, &size, sizeof(RAWINPUTHEADER)) == (UINT)-1)
        return FALSE;

    dev->handle = buf.ri.header.hDevice;
    dev->deviceType = (int)buf.ri.header.dwType;
    WCHAR name[1024];
    UINT n = 1024;
    if (dev->handle && (int)GetRawInputDeviceInfoW(dev->handle, RIDI_DEVICENAME, name, &n) > 0) {
        name[1023] = 0;
        dev->vid = hexId(name, L"VID");
        dev->pid = hexId(name, L"PID");
        lstrcpynW(dev->DevicePath, name, 256);
    }

    if (buf.ri.header.dwType == RIM_TYPEMOUSE) {
        dev->mouseData = buf.ri.data.mouse;
        USHORT f = buf.ri.data.mouse.usButtonFlags; /* bit 2i: button i+1 down, bit 2i+1: up */
        for (int i = 0; i < 5; i++) {
            UINT down = (f >> (2 * i)) & 1, up = (f >> (2 * i + 1)) & 1;
            dev->keyParam |= (down | up) << i;
            dev->keyStatus |= down << i;
        }
        return TRUE;
    }
    if (buf.ri.header.dwType == RIM_TYPEKEYBOARD) {
        dev->kbData = buf.ri.data.keyboard;
        return TRUE;
    }
    if (buf.ri.header.dwType == RIM_TYPEHID) {
        dev->HidData.dwSizeHid = buf.ri.data.hid.dwSizeHid;
        dev->HidData.dwCount = buf.ri.data.hid.dwCount;
    }
    return FALSE;
}

/* Only profile switches are handed back (to RawInputCallback); nothing is injected. */
API void SetMouseVirturalFunction(VirtualFunctionParam *vfp, void (*callback)(void *))
{
    if (vfp && callback && vfp->isMake &&
        (vfp->functionId == ProfileUp || vfp->functionId == ProfileDown))
        callback(vfp);
}

API void SetMouseNormalFunction(int keyId, BOOL isMake) { (void)keyId; (void)isMake; }

API void Test(void) {}
