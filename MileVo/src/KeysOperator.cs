using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MileVo
{
    /// <summary>
    /// Maps virtual-key codes, as VirtualKeyCorrection returns them, to HID keyboard usage IDs
    /// (usage page 7), and usage IDs to the names shown in the key box and on button labels.
    /// </summary>
    public static class KeysOperator
    {
        private static readonly Dictionary<Keys, byte> usageIds = new Dictionary<Keys, byte>();
        /// <summary>
        /// There is one slot for each possible byte, so GetKeyString can index any usage id. Slots
        /// never filled stay null and come back as an empty name.
        /// </summary>
        private static readonly string[] keyNames = new string[256];

        static KeysOperator()
        {
            for (int i = 0; i < 26; i++)
            {
                Add(Keys.A + i, 4 + i, ((char)('A' + i)).ToString());
            }
            // Usage order is 1 to 9 and then 0, both on the main row and on the keypad.
            for (int i = 0; i < 10; i++)
            {
                // Example: D1 is 30, D9 is 38 and D0 is 39. NumPad1 is 89 and NumPad0 is 98.
                Add(Keys.D0 + i, i == 0 ? 39 : 29 + i, i.ToString());
                Add(Keys.NumPad0 + i, i == 0 ? 98 : 88 + i, "Num " + i);
            }
            for (int i = 0; i < 12; i++)
            {
                Add(Keys.F1 + i, 58 + i, "F" + (i + 1));
                // Example: i = 11 gives F12 at usage 69 and F24 at 115.
                Add(Keys.F13 + i, 104 + i, "F" + (i + 13));
            }
            Add(Keys.Return, 40, "Enter");
            Add(Keys.Escape, 41, "Esc");
            Add(Keys.Back, 42, "Backspace");
            Add(Keys.Tab, 43, "Tab");
            Add(Keys.Space, 44, "Space");
            Add(Keys.OemMinus, 45, "-");
            Add(Keys.Oemplus, 46, "=");
            Add(Keys.OemOpenBrackets, 47, "[");
            Add(Keys.OemCloseBrackets, 48, "]");
            Add(Keys.OemPipe, 49, "\\");
            Add(Keys.OemSemicolon, 51, ";");
            Add(Keys.OemQuotes, 52, "'");
            Add(Keys.Oemtilde, 53, "`");
            Add(Keys.Oemcomma, 54, ",");
            Add(Keys.OemPeriod, 55, ".");
            Add(Keys.OemQuestion, 56, "/");
            Add(Keys.CapsLock, 57, "Caps Lock");
            Add(Keys.PrintScreen, 70, "Print Screen");
            Add(Keys.Scroll, 71, "Scroll Lock");
            Add(Keys.Pause, 72, "Pause");
            Add(Keys.Insert, 73, "Insert");
            Add(Keys.Home, 74, "Home");
            Add(Keys.PageUp, 75, "Page Up");
            Add(Keys.Delete, 76, "Delete");
            Add(Keys.End, 77, "End");
            Add(Keys.PageDown, 78, "Page Down");
            Add(Keys.Right, 79, "Right");
            Add(Keys.Left, 80, "Left");
            Add(Keys.Down, 81, "Down");
            Add(Keys.Up, 82, "Up");
            Add(Keys.NumLock, 83, "Num Lock");
            Add(Keys.Divide, 84, "Num /");
            Add(Keys.Multiply, 85, "Num *");
            Add(Keys.Subtract, 86, "Num -");
            Add(Keys.Add, 87, "Num +");
            // Keypad Enter shares Keys.Return, so it gets a name here but no dictionary entry.
            // VirtualKeyToUsageId returns 88 for it from the E0 flag instead.
            keyNames[88] = "Num Enter";
            Add(Keys.Decimal, 99, "Num .");
            Add(Keys.Apps, 101, "Apps");
            // Left and right modifiers share a name, so a label cannot show which side was
            // pressed, although their usage ids differ.
            Add(Keys.LControlKey, 224, "Ctrl");
            Add(Keys.LShiftKey, 225, "Shift");
            Add(Keys.LMenu, 226, "Alt");
            Add(Keys.LWin, 227, "Win");
            Add(Keys.RControlKey, 228, "Ctrl");
            Add(Keys.RShiftKey, 229, "Shift");
            Add(Keys.RMenu, 230, "Alt");
            Add(Keys.RWin, 231, "Win");
        }

        /// <summary>
        /// A second Add for the same key or usage id overwrites the first.
        /// </summary>
        private static void Add(Keys key, int usageId, string name)
        {
            usageIds[key] = (byte)usageId;
            keyNames[usageId] = name;
        }

        /// <summary>
        /// Enter with E0 set is the keypad Enter. A key without a usage gives 0.
        /// </summary>
        public static void VirtualKeyToUsageId(Keys key, ref int usageId, bool isE0)
        {
            byte id;
            if (key == Keys.Return && isE0)
            {
                usageId = 88;
            }
            else
            {
                // The incoming usageId is never read, only overwritten.
                usageId = usageIds.TryGetValue(key, out id) ? id : 0;
            }
        }

        public static string GetKeyString(byte usageId)
        {
            return keyNames[usageId] ?? "";
        }
    }
}
