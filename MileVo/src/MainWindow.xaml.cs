/*
 * Runs the main configuration window for a multi-button mouse. It shows one check box per device
 * button and lets the user pick a function for the checked button from lvMenu. The result is
 * written into the selected profile in Global.obscProfiles and saved through
 * Global.currentProduct. WndProc splits raw input into mouse-button events for the current
 * product, which go to RawInputHook as virtual functions, and keyboard events, which go through
 * rawInputKbdMessage to ParseKeyboardData for key-combination capture. Hooks need the window
 * handle, so they are set up in SourceInitialized; handlers for Global's events are attached in
 * Loaded and detached in Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using static MileVo.Global;


#pragma warning disable 618
namespace MileVo
{
    public partial class MainWindow
    {
        #region Windows System Message Defines
        /// <summary>
        /// Standard Windows message number for raw input. VirtualKeyCorrection also returns this
        /// value as a marker, and ParseKeyboardData drops any key event that carries it.
        /// </summary>
        public const int WM_INPUT = 0x00FF;
        /// <summary>
        /// Values from 0x8000 up lie in the WM_APP range, which Windows leaves free for
        /// application-defined messages.
        /// </summary>
        public const int WM_HOOK_KB = 0x8001;
        public const int WM_HOOK_MOUSE_BUTTON = 0x8002;
        public const int WM_HOOK_MOUSE_WHEEL = 0x8003;
        /// <summary>
        /// WndProc also compares this value with the wparam of WM_DEVICECHANGE and treats a match
        /// as a removal signal for a supported VID/PID.
        /// </summary>
        public const int WM_HOOK_MOUSE_TRACE = 0x8004;
        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_DEVICECHANGE = 0x0219;
        public const int WM_HOTKEY = 0x0312;
        #endregion

        /// <summary>
        /// Window handle, set in MainWindow_SourceInitialized and zero before that event. It is
        /// used for device notifications and for blocking hot keys.
        /// </summary>
        public static IntPtr hwnd;
        private int hotKey;
        private bool AltKeyDown = false;
        private bool winKeyDown = false;


        private System.Windows.Forms.NotifyIcon notifyIcon;

        private ExtendFunction extend = new ExtendFunction();

        /// <summary>
        /// Receives every parsed raw input event whose keyParam is zero, that is one with no
        /// mouse-button bits. MainWindow_Loaded adds RawInputProc to it and MainWindow_Unloaded
        /// removes it.
        /// </summary>
        public static RawInputKbdMessageEvent rawInputKbdMessage;
        public delegate IntPtr RawInputKbdMessageEvent(RIDevice device);

        /// <summary>
        /// Shared between calls of the static VirtualKeyCorrection. It is set when a Ctrl event
        /// arrives with flags 4 or 5 and cleared by a NumLock event with flags 1, so NumLock events
        /// in between are dropped.
        /// </summary>
        private static bool isPauseKey = false; 

        /// <summary>
        /// Usage IDs of the keys held down while tbKbdKey captures a combination. ParseKeyboardData
        /// keeps at most four and no duplicates, so they fit btnApply_Click's five-byte param with
        /// the count in the last byte.
        /// </summary>
        ObservableCollection<int> recordKeys = new ObservableCollection<int>();

        /// <summary>
        /// Localised menu labels, rebuilt by LanguageChanged. An entry's position in this list
        /// equals its FUNCTION_MENU value, and lvMenu's SelectedIndex is cast straight to
        /// FUNCTION_MENU.
        /// </summary>
        List<string> listMenu = new List<string>();

        /// <summary>
        /// Result of Global.CheckProduct. NeedAssign makes the window show SettingWindow, after
        /// which the state is switched to MultyDevice so the dialog is not shown again from that
        /// state.
        /// </summary>
        CHECK_RESULT CheckResult;

        /// <summary>
        /// Index of the checked button check box, matching indexes in the profile's buttonsParam
        /// and the product's buttonLabelParams. Chkb_Checked sets it to -1 when no box is checked,
        /// which makes btnApply_Click return early.
        /// </summary>
        int currentButtonId;

        /// <summary>
        /// Item order of lvMenu. Entries from KeyboardFunction on also select gdFunction columns:
        /// SetFunctionController shows the column at value minus 2, so KeyboardFunction shows
        /// column 0 and UserConfiguration column 6.
        /// </summary>
        private enum FUNCTION_MENU : int
        {
            Default = 0,
            Disable = 1,
            KeyboardFunction = 2,
            MouseFunction = 3,
            StartProgram = 4,
            MultiMediaPlayer = 5,
            WinSystemFunction = 6,
            TextInput = 7,
            UserConfiguration = 8,
        }

        /// <summary>
        /// True while Global has a current product. It decides whether closing asks for
        /// confirmation, whether the raw input hook is enabled, and whether the configuration
        /// controls are shown.
        /// </summary>
        private bool IsDeviceOk
        {
            get
            {
                return Global.currentProduct != null; 
            }
        }


        #region    MainWindow
        /// <summary>
        /// InitWindow runs here, before any window handle exists, so setup that needs the handle
        /// waits for the SourceInitialized handler.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitWindow();
            
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += MainWindow_Loaded;
            Unloaded += MainWindow_Unloaded;
        }

        /// <summary>
        /// Runs once the window is laid out. The "-min" command-line switch sends the window
        /// straight to the tray; then handlers are attached and the UI is filled in the current
        /// language.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Global.cmdLine.Contains("-min"))
            {
                InitialTray();
            }
            // A left-button press anywhere on the window body starts a drag that moves the window.
            MouseDown += delegate(object x, MouseButtonEventArgs y)
            {
                if (y.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };

            // No menu entry is selected yet, so SetFunctionController collapses every function
            // column; LanguageChanged then fills all texts and lists.
            SetFunctionController();
            LanguageChanged();
            StateChanged += MainWindow_StateChanged;
            PreviewKeyDown+=new KeyEventHandler(MainWindow_PreviewKeyDown);
            Global.LanguageChanged += LanguageChanged;

            Global.ProductSelectChanged += ProductSelectChanged;
            Global.DeviceChanged += DeviceChanged;
            this.cmbbProfile.SelectionChanged += this.cmbbProfile_SelectionChanged;
            // rawInputKbdMessage is static, so this handler stays attached until Unloaded removes
            // it.
            rawInputKbdMessage += RawInputProc;

            // CheckResult came from InitWindow. When the product needs assigning, the main window
            // is hidden while the modal SettingWindow runs. The state then moves to MultyDevice so
            // the question is not asked again.
            if (CheckResult == CHECK_RESULT.NeedAssign)
            {
                Visibility = Visibility.Hidden;
                SettingWindow win = new SettingWindow(this, CheckResult);
                win.ShowDialog();
                CheckResult = CHECK_RESULT.MultyDevice;
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches everything Loaded attached, including the static Global events and the static
        /// rawInputKbdMessage, which would otherwise keep referring to this window.
        /// </summary>
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            StateChanged -= MainWindow_StateChanged;
            PreviewKeyDown-=MainWindow_PreviewKeyDown;
            Global.LanguageChanged -= LanguageChanged;
            Global.ProductSelectChanged -= ProductSelectChanged;
            Global.DeviceChanged -= DeviceChanged;
            this.cmbbProfile.SelectionChanged -= this.cmbbProfile_SelectionChanged;
            rawInputKbdMessage -= RawInputProc;
        }

        /// <summary>
        /// Minimising sends the window to the tray: InitialTray hides it and sets it back to
        /// Normal. Focus moves to lvMenu first, away from the capture box.
        /// </summary>
        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                lvMenu.Focus();
                InitialTray();
            }
        }
        /// <summary>
        /// The HWND exists only from this event on, so the raw input callback, HID device
        /// notification, the WndProc hook and raw input registration are all set up here. The hook
        /// is then enabled or disabled depending on whether a product is present.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            RawInputHook.callbackFunc += RawInputCallback;

            WindowInteropHelper helper = new WindowInteropHelper(this);
            hwnd = helper.Handle;
            UsbHidCtrl.RegisterDevNotification(hwnd, UsbHidCtrl.GUID_DEVINTERFACE_HID);
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
            RawInputHook.RegisterRawInputHook(hwnd);

            SetRawInputHookStatus();
        }
        /// <summary>
        /// Tells RawInputHook whether a supported product is present. DeviceChanged calls this
        /// again whenever the current product object changes.
        /// </summary>
        public void SetRawInputHookStatus()
        {
            RawInputHook.SetDeviceStatus(this.IsDeviceOk);
        }
        /// <summary>
        /// Unregisters device notifications and stops Global's device monitor when the window
        /// closes; e.Cancel is left as passed in.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            UsbHidCtrl.UnregisterDevNotification(hwnd);
            Global.StopMonitorDevice();
        }

        /// <summary>
        /// Alt is tracked across key events so that Alt+F4 can be caught: an Alt press sets
        /// AltKeyDown, and any other key clears it after the check. Example: Alt, then F4 with a
        /// device present opens the close question; answering No marks the key handled, so the
        /// window stays open.
        /// </summary>
        void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                AltKeyDown = true;
            }
            if (key == Key.F4 && AltKeyDown)
            {
                // While the capture box has focus, every key is marked handled here. Alt+F4 then
                // does not close the window, and the box text changes only through
                // ParseKeyboardData.
                if (tbKbdKey.IsFocused)
                    e.Handled = true;
                else if(IsDeviceOk && MessageBox.Show(Global.currentLang.GetString(LANG_INDEX.Close_Tips), Global.currentLang.GetString(LANG_INDEX.MSG_CUSTION_TITLE), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    e.Handled = true;
            }
            else
            {
                // The same holds for all other keys: the capture box never receives normal typing.
                if (tbKbdKey.IsFocused)
                    e.Handled = true;
            }
            if (key != Key.LeftAlt && key != Key.RightAlt)
            {
                AltKeyDown = false;
            }

        }
        
        /// <summary>
        /// 初期化窗口
        /// </summary>
        public void InitWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;


            // Each system button gets a SystemButtonImage as its data context, holding the paths
            // of its normal and hover images.
            SystemButtonImage imgSetting = new SystemButtonImage();
            imgSetting.ImgNormal = @"/Images/setting_normal.png";
            imgSetting.ImgHover = @"/Images/setting_hover.png";
            btnSetting.DataContext = imgSetting;
            SystemButtonImage imgMin = new SystemButtonImage();
            imgMin.ImgNormal = @"/Images/min_normal.png";
            imgMin.ImgHover = @"/Images/min_hover.png";
            btnMin.DataContext = imgMin;
            SystemButtonImage imgClose = new SystemButtonImage();
            imgClose.ImgNormal = @"/Images/close_normal.png";
            imgClose.ImgHover = @"/Images/close_hover.png";
            btnClose.DataContext = imgClose;

            // Apply stays hidden until lvMenu has a selection; lvMenu_SelectionChanged shows it.
            btnApply.Visibility = Visibility.Hidden;

            // Both radio buttons bind to the same ExtendFunction. Its Mode chooses between program
            // and web page in btnApply_Click and ExtendMode_Changed.
            radioProgram.DataContext = extend;
            radioWebPage.DataContext = extend;
            radioProgram.Checked += this.ExtendMode_Changed;
            radioWebPage.Checked += this.ExtendMode_Changed;
            // The product check and the device monitor start here, before Loaded, so CheckResult
            // is ready when MainWindow_Loaded tests it.
            CheckResult = Global.CheckProduct();
            Global.StartMonitorDevice(this);
        }

        /// <summary>
        /// Switches between the configuration view and the "no device" label. All configuration
        /// panels share one visibility, Apply is hidden along with them, and lbNoDevice always
        /// takes the opposite state.
        /// </summary>
        public void SetControlVisable(bool isVisable)
        {
            this.gdFunction.Visibility = this.gdReset.Visibility = this.lvMenu.Visibility = this.cvMouseButton.Visibility = this.gdProfile.Visibility = this.imgProduct.Visibility = (isVisable ? Visibility.Visible : Visibility.Hidden);
            if (!isVisable)
            {
                this.btnApply.Visibility = System.Windows.Visibility.Hidden;
            }
            this.lbNoDevice.Visibility = isVisable ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Moves the window to the notification area. WindowState is reset to Normal so that a
        /// later restore shows the full window. The icon is built once from icon.ico in the
        /// application directory and then reused.
        /// </summary>
        void InitialTray()
        {
            try
            {
                Visibility = Visibility.Hidden;
                WindowState = WindowState.Normal;

                if (notifyIcon == null)
                {
                    notifyIcon = new System.Windows.Forms.NotifyIcon();
                    notifyIcon.Icon = new Drawing.Icon(string.Format("{0}\\icon.ico", Global.appDirectory));
                    notifyIcon.MouseClick += notifyIcon_MouseClick;

                }
                
                notifyIcon.Visible = true;
            }
            catch (Exception e)
            {
                // On failure the error is shown, the window is closed and the exception is thrown
                // again to the caller.
                MessageBox.Show(e.Message);
                notifyIcon.Visible = false;
                Close();
                throw e;
            }
        }
        #endregion


        #region NotifyIcon

        /// <summary>
        /// A left click restores the window and hides the tray icon. A right click opens the
        /// NotifyIconMenu resource after setting its Open and Exit headers in the current language.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                this.Visibility = Visibility.Visible;
                WindowState = WindowState.Normal;
                if (notifyIcon != null)
                {
                    notifyIcon.Visible = false;
                }

            }
            else if (e.Button == Forms.MouseButtons.Right)
            {

                ContextMenu menu = (ContextMenu)FindResource("NotifyIconMenu");

                foreach (var item in menu.Items)
                {
                    if (item.GetType() == typeof(MenuItem))
                    {
                        if (((MenuItem)item).Name == "MenuOpen")
                        {
                            ((MenuItem)item).Header = Global.currentLang.GetString(LANG_INDEX.Open);
                        }

                        else if (((MenuItem)item).Name == "MenuExit")
                        {
                            ((MenuItem)item).Header = Global.currentLang.GetString(LANG_INDEX.Exit);
                        }

                    }
                }
                menu.IsOpen = true;
                Application.Current.MainWindow.Activate();
            }
        }
        #endregion
        
        /// <summary>
        /// Receives a native VirtualFunctionParam from RawInputHook and acts only on the two
        /// profile-switch function ids; other ids are ignored here. The change runs through
        /// Dispatcher.Invoke on the window's thread, and the native caller waits until it is done.
        /// </summary>
        public void RawInputCallback(IntPtr pParam)
        {
            VirtualFunctionParam vfp = (VirtualFunctionParam)Marshal.PtrToStructure(
                 pParam, typeof(VirtualFunctionParam));
            this.Dispatcher.Invoke((ThreadStart)delegate
            {
                // Steps through the profiles without wrapping: ProfileUp stops at index 0 and
                // ProfileDown at Count - 1. Example: with three profiles and index 2 selected,
                // ProfileDown leaves the index at 2.
                if (vfp.functionId == (int)FUNCTION_ID.ProfileUp)
                {
                    int currentProfileId = Global.SelectedProfileId;
                    if (currentProfileId > 0)
                    {
                        --Global.SelectedProfileId;
                    }
                }
                else if (vfp.functionId == (int)FUNCTION_ID.ProfileDown)
                {
                    int count = Global.obscProfiles.Count;
                    int currentProfileId = Global.SelectedProfileId;
                    if (currentProfileId<count-1)
                    {
                        ++Global.SelectedProfileId;
                    }
                }
            });
        }


        #region Window Proc
        /// <summary>
        /// Handles raw input, device change and hot-key messages. It always returns zero and never
        /// sets handled, so WPF still processes each message afterwards.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            IntPtr result = IntPtr.Zero;
            if (msg == WM_INPUT)
            {
                RIDevice device = new RIDevice();
                // ParseRawInputData fills device; events that fail to parse are ignored.
                if (RawInputHook.ParseRawInputData(lparam, out device))
                {
                    // keyParam carries one bit per mouse button, up to five. An event with no
                    // button bits is treated as keyboard input and forwarded to
                    // rawInputKbdMessage.
                    if (device.keyParam != 0)
                    {
                        Boolean isCurrentDevice = Global.IsCurrentProduct((ushort)device.vid, (ushort)device.pid);
                        // Each set bit i is button i, and the same bit of keyStatus tells a press
                        // (1) from a release (0). Example: keyParam 0b00101 with keyStatus 0b00001
                        // handles button 0 as pressed and button 2 as released.
                        for (int i = 0; i < 5; i++)
                        {
                            if (((device.keyParam >> i) & 0x01) == 1)
                            {
                                int buttonId = i;
                                bool isMake = (((device.keyStatus >> i) & 0x01) == 1);

                                // Buttons of the current product use the mapping from the selected
                                // profile and go to RawInputHook as a virtual function, with
                                // callbackFunc as the route back for profile switches. Buttons of
                                // other devices are passed on with their normal behaviour and
                                // press state.
                                if (isCurrentDevice)
                                {

                                    // The selected profile must have an entry for every button bit
                                    // that can be set, up to index four.
                                    ProfileButtonParam btnParam = Global.obscProfiles[Global.SelectedProfileId].buttonsParam[buttonId];
                                    VirtualFunctionParam vfp = GetVirtualFunctionParam(btnParam, device, isMake);

                                    RawInputHook.SetMouseVirturalFunction(out vfp, RawInputHook.callbackFunc);
                                    // Waits about one millisecond after each mapped button before
                                    // handling the next bit.
                                    HighPrecisionTimer.Sleep(1);
                                }
                                else
                                {
                                    RawInputHook.SetMouseNormalFunction(buttonId, isMake);
                                }
                            }
                        }
                    }
                    else if (rawInputKbdMessage != null)
                    {
                        rawInputKbdMessage(device);
                    }
                }
            }
            else if (msg == WM_DEVICECHANGE)
            {
                // Handles only device arrivals and the WM_HOOK_MOUSE_TRACE value as wparam. lparam
                // then points to a broadcast header, and the header's device type must be a device
                // interface before it is read as DEV_BROADCAST_DEVICEINTERFACE.
                if (wparam.ToInt32() == (int)UsbHidCtrl.DBT.DEVICEARRIVAL || wparam.ToInt32() == WM_HOOK_MOUSE_TRACE)
                {
                    unsafe
                    {
                        UsbHidCtrl.DEV_BROADCAST_HDR* bc = (UsbHidCtrl.DEV_BROADCAST_HDR*)lparam.ToPointer();
                        UsbHidCtrl.DEV_BROADCAST_DEVICEINTERFACE* d = (UsbHidCtrl.DEV_BROADCAST_DEVICEINTERFACE*)bc;
                        if (null != d && ((int)UsbHidCtrl.DBT.DEVTYP_DEVICEINTERFACE == (*bc).dbch_devicetype))
                        {
                            string devPath = UsbHidCtrl.GetDevPath(d);
                            uint VID, PID;
                            UsbHidCtrl.GetVidPid(devPath, out VID, out PID);
                            // Packs VID into the high 16 bits and PID into the low 16 bits for the
                            // lookup. Example: VID 0x1234 and PID 0x5678 give 0x12345678.
                            uint devID = (VID << 16) | PID;
                            if (Global.allSupportVidPid.Contains(devID))
                            {
                                // Global then waits for the device to go away or to come up, and
                                // reports back through the window passed to it.
                                if (wparam.ToInt32() == WM_HOOK_MOUSE_TRACE)
                                {
                                    Global.WaitForDeviceRemove(this, VID, PID);
                                }
                                else if (wparam.ToInt32() == (int)UsbHidCtrl.DBT.DEVICEARRIVAL)
                                {
                                    Global.WaitForDeviceArrival(this, VID, PID);
                                }
                            }
                        }
                    }
                }
            }
            else if (msg == WM_HOTKEY)
            {
                // Hot-key messages only write a separator line to the debug output.
                Global.DebugString(string.Format("---------------------------------"));
            }

            return result;
        }
        /// <summary>
        /// Handler for rawInputKbdMessage. Only keyboard devices reach ParseKeyboardData, and the
        /// return value is always zero.
        /// </summary>
        public IntPtr RawInputProc(RIDevice device)
        {
            if (device.DeviceType == RIDeviceType.Keyboard)
            {
                ParseKeyboardData(device.kbData);
            }
            return IntPtr.Zero;
        }
        #endregion


        /// <summary>
        /// Records a key combination while the keyboard function is selected and tbKbdKey has
        /// focus. A press adds the corrected key's usage ID to recordKeys and redraws the box; a
        /// release removes the ID. Only presses rewrite the text and Tag, so the last combination
        /// stays in the box after the keys are released, ready for btnApply_Click.
        /// </summary>
        private void ParseKeyboardData(RIKeyboardData data)
        {
            if (lvMenu.SelectedIndex == (int)FUNCTION_MENU.KeyboardFunction && tbKbdKey.IsFocused)
            {
                // The E0 bit lets VirtualKeyCorrection tell right-hand and extended keys from
                // their left or keypad twins.
                bool isE0BitSet = (data.Flags & RIKeyboardFlags.KeyE0) != 0;
                bool isHotKey = false;
                int correctedVkCode = VirtualKeyCorrection(data.VirtualKey, isE0BitSet, data.ScanCode, ref isHotKey, (ushort)data.Flags);
                // WM_INPUT marks events to drop (NumLock events after Pause, and shift events with
                // E0 set); 0 comes from Clear when NumLock is off.
                if (correctedVkCode == WM_INPUT || correctedVkCode == 0)
                {
                    return;
                }
                // make code
                if ((data.Flags & RIKeyboardFlags.Up) != RIKeyboardFlags.Up)
                {

                    // At most four keys are kept; further presses while four are held are ignored.
                    if (recordKeys.Count >= 4)
                    {
                        return;
                    }
                    int usageId = 0;
                    KeysOperator.VirtualKeyToUsageId((Forms.Keys)correctedVkCode, ref usageId, isE0BitSet);
                    // A held key repeats its press event; its usage ID is already recorded, so
                    // repeats change nothing.
                    if (recordKeys.Contains(usageId))
                    {
                        return;
                    }
                    else
                    {
                        recordKeys.Add(usageId);
                        // The display order is built on a copy, so recordKeys keeps press order
                        // for removals. Each pass moves matching IDs to the front and the last
                        // pass wins: 224 or 228 first, then 225 or 229, then 226 or 230, then 227
                        // or 231, then other keys in press order. Example: pressing X, then 227,
                        // then 224 shows 224 + 227 + X.
                        ObservableCollection<int> sortedKeys = new ObservableCollection<int>(recordKeys);
                        for (int i = 0; i < sortedKeys.Count; i++)
                        {
                            if ((227 == sortedKeys[i] || 231 == sortedKeys[i]))
                            {
                                sortedKeys.Move(i, 0);
                            }
                        }
                        for (int i = 0; i < sortedKeys.Count; i++)
                        {
                            if ((226 == sortedKeys[i] || 230 == sortedKeys[i]))
                            {
                                sortedKeys.Move(i, 0);
                            }
                        }
                        for (int i = 0; i < sortedKeys.Count; i++)
                        {
                            if ((225 == sortedKeys[i] || 229 == sortedKeys[i]))
                            {
                                sortedKeys.Move(i, 0);
                            }
                        }
                        for (int i = 0; i < sortedKeys.Count; i++)
                        {
                            if ((224 == sortedKeys[i] || 228 == sortedKeys[i]))
                            {
                                sortedKeys.Move(i, 0);
                            }
                        }

                        // Builds "A + B + C" from the key names and collects the IDs in the same
                        // order. The list goes into tbKbdKey.Tag, which btnApply_Click reads.
                        string btnParamStr = "";
                        List<int> temp = new List<int>();
                        foreach (int id in sortedKeys)
                        {
                            string keyStr = string.Format("{0}", KeysOperator.GetKeyString((byte)id));
                            if (btnParamStr.Length == 0)
                            {
                                btnParamStr += keyStr;
                            }
                            else
                            {
                                btnParamStr = string.Format("{0} + {1}", btnParamStr, keyStr);
                            }
                            temp.Add(id);
                        }
                        tbKbdKey.Text = btnParamStr;
                        tbKbdKey.Tag = temp;
                    }
                }
                // break code
                else
                {
                    // The usage ID is computed the same way as on press, so it matches the stored
                    // one. Removing an ID that was never stored, such as a fifth key, has no
                    // effect.
                    if ((data.Flags & RIKeyboardFlags.Up) != 0)
                    {
                        int usageId = 0;
                        KeysOperator.VirtualKeyToUsageId((Forms.Keys)correctedVkCode, ref usageId, isE0BitSet);
                        recordKeys.Remove(usageId);
                    }
                }
            }
        }
        /// <summary>
        /// Simpler correction that only splits the generic Ctrl, Alt and Shift codes into their
        /// left and right codes. The E0 bit decides for Ctrl and Alt, and the make code decides for
        /// Shift; every other key is returned unchanged.
        /// </summary>
        private static int VirtualKeyCorrection(int virtualKey, bool isE0BitSet, int makeCode)
        {

            int correctedVkCode = virtualKey;
            switch ((Forms.Keys)virtualKey)
            {
                // Right-hand CTRL and ALT have their e0 bit set 
                case Forms.Keys.ControlKey:
                    correctedVkCode = (isE0BitSet ? (int)Forms.Keys.RControlKey : (int)Forms.Keys.LControlKey);
                    break;
                case Forms.Keys.Menu:

                    correctedVkCode = (isE0BitSet ? (int)Forms.Keys.RMenu : (int)Forms.Keys.LMenu);
                    break;
                // right hand SHIFT has a special make code
                case Forms.Keys.ShiftKey:
                    correctedVkCode = (makeCode == 0x36 ? (int)Forms.Keys.RShiftKey : (int)Forms.Keys.LShiftKey);
                    break;
                default:
                    correctedVkCode = virtualKey;
                    break;
            }
            return correctedVkCode;
        }
        /// <summary>
        /// 函数获取修正后的虚拟键值。
        /// </summary>
        public static int VirtualKeyCorrection(int vkCode, bool isE0BitSet, int makeCode, ref bool isHotKey, ushort flags)
        {
            int correctedVkCode = vkCode;
            isHotKey = false;
            const short NUMLOCK_CODE = 0x90;

            // GetKeyState returns exactly 1 when NumLock is toggled on and not held down; only
            // that value switches the keypad keys below to their numeric codes.
            short numLockFlag = Win32.GetKeyState(NUMLOCK_CODE);
            switch ((Forms.Keys)vkCode)
            {
                // A generic or left Ctrl event with flags 4 or 5 is reported as Pause and arms
                // isPauseKey. Otherwise E0 picks right Ctrl and no E0 picks left Ctrl.
                case Forms.Keys.ControlKey:
                case Forms.Keys.LControlKey:
                    // 解决pasue键虚拟无法的问题
                    if (flags == 4 || flags == 5)
                    {
                        correctedVkCode = (int)Forms.Keys.Pause;
                        isPauseKey = true;
                        isHotKey = true;
                    }
                    else
                    {
                        correctedVkCode = (isE0BitSet ?
                        (int)Forms.Keys.RControlKey : (int)Forms.Keys.LControlKey);
                        isHotKey = true;
                    }
                    break;
                case Forms.Keys.NumLock:
                    // While isPauseKey is armed, NumLock events come back as WM_INPUT and are
                    // dropped by the caller; the event with flags 1 disarms it. When it is not
                    // armed, NumLock keeps its own code.
                    if (isPauseKey)
                    {
                        correctedVkCode = WM_INPUT;
                        if (flags == 1)
                        {
                            isPauseKey = false;
                        }

                    }
                    break;
                // E0 picks right Alt, otherwise left Alt.
                case Forms.Keys.Menu:
                case Forms.Keys.LMenu:
                    correctedVkCode = (isE0BitSet ?
                        (int)Forms.Keys.RMenu : (int)Forms.Keys.LMenu);
                    isHotKey = true;
                    break;
                case Forms.Keys.ShiftKey:
                case Forms.Keys.LShiftKey:
                    // A shift event with E0 set gets the WM_INPUT marker and is dropped. Otherwise
                    // the make code 0x36 picks the right shift and anything else
                    // the left shift.
                    if (isE0BitSet == true)
                    {
                        correctedVkCode = WM_INPUT;
                    }
                    else
                    {
                        correctedVkCode = (makeCode == 0x36 ? (int)Forms.Keys.RShiftKey :
                            (int)Forms.Keys.LShiftKey);
                    }
                    isHotKey = true;
                    break;
                // This case label is 0x71 | 0x80 = 0xF1, not F2 or F17 alone. E0 picks LWin and no
                // E0 picks RWin.
                case Forms.Keys.F2 | Forms.Keys.F17:
                    correctedVkCode = (isE0BitSet ? (int)Forms.Keys.LWin : (int)Forms.Keys.RWin);
                    isHotKey = true;
                    break;
                // Both Windows keys keep their codes but count as hot keys.
                case Forms.Keys.LWin:
                    correctedVkCode = vkCode;
                    isHotKey = true;
                    break;
                case Forms.Keys.RWin:
                    correctedVkCode = vkCode;
                    isHotKey = true;
                    break;
                // With E0, this key is the keypad divide. Without E0 it keeps its own code.
                case Forms.Keys.OemQuestion:
                    if (isE0BitSet)
                    {
                        correctedVkCode = (int)Forms.Keys.Divide;
                    }
                    else
                    {
                        correctedVkCode = vkCode;
                    }
                    break;
                // Navigation keys without E0 come from the numeric keypad. With NumLock on they
                // map to the keypad codes NumPad0 to NumPad9 and Decimal; with it off they keep the
                // navigation code. Keys with E0 set come from the separate navigation block and pass
                // through unchanged.
                case Forms.Keys.Delete:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.Decimal : (int)Forms.Keys.Delete;
                        }
                    }
                    break;
                case Forms.Keys.Insert:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad0 : (int)Forms.Keys.Insert;
                        }
                    }
                    break;
                case Forms.Keys.End:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad1 : (int)Forms.Keys.End;
                        }
                    }
                    break;
                case Forms.Keys.Down:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad2 : (int)Forms.Keys.Down;
                        }
                    }
                    break;
                case Forms.Keys.Next:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad3 : (int)Forms.Keys.Next;
                        }
                    }
                    break;
                case Forms.Keys.Left:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad4 : (int)Forms.Keys.Left;
                        }
                    }
                    break;
                // With NumLock off this key returns 0, which ParseKeyboardData drops.
                case Forms.Keys.Clear:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad5 : 0;
                        }
                    }
                    break;
                case Forms.Keys.Right:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad6 : (int)Forms.Keys.Right;
                        }
                    }
                    break;
                case Forms.Keys.Home:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad7 : (int)Forms.Keys.Home;
                        }
                    }
                    break;
                case Forms.Keys.Up:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad8 : (int)Forms.Keys.Up;
                        }
                    }
                    break;
                case Forms.Keys.Prior:
                    {
                        if (!isE0BitSet)
                        {
                            correctedVkCode = numLockFlag == 1 ? (int)Forms.Keys.NumPad9 : (int)Forms.Keys.Prior;
                        }
                    }
                    break;
                // With E0 this key becomes Snapshot, without it Multiply.
                case Forms.Keys.Multiply:
                    {
                        correctedVkCode = isE0BitSet
                            ? (int)Forms.Keys.Snapshot
                            : (int)Forms.Keys.Multiply;
                    }
                    break;
                // Any other key keeps its code and is not a hot key.
                default:
                    {
                        correctedVkCode = vkCode;
                        isHotKey = false;
                    }
                    break;
            }
            return correctedVkCode;
        }
        /// <summary>
        /// Copies a profile button entry into the fixed-layout struct handed to RawInputHook: key
        /// and function ids, the press flag as 1 or 0, the device's VID and PID, the first five
        /// param bytes and up to 256 characters of Context. btnParam.param must hold at least five
        /// bytes. A null or empty Context leaves the context buffer as created.
        /// </summary>
        private unsafe VirtualFunctionParam GetVirtualFunctionParam(ProfileButtonParam btnParam, RIDevice device, bool isMake)
        {
            VirtualFunctionParam vfp=new VirtualFunctionParam();
            vfp.keyId = btnParam.KeyId;
            vfp.isMake = (isMake ? 1 : 0);
            vfp.Vid = device.vid;
            vfp.Pid = device.pid;
            vfp.functionId = btnParam.FunctionId;
            
            byte[] paramArray=btnParam.param;

            Marshal.Copy(paramArray, 0, (IntPtr)vfp.param, 5);
            if (btnParam.Context != null)
            {
                char[] contextArray = btnParam.Context.ToCharArray();
                // Longer text is cut at 256 characters, the same limit the text input box and
                // btnApply_Click keep.
                int length = (contextArray.Length > 256 ? 256 : contextArray.Length);
                if (contextArray != null && contextArray.Length > 0)
                {
                    Marshal.Copy(contextArray, 0, (IntPtr)vfp.context, length);
                }
            }
            return vfp;
        }

        #region  Button Event

        /// <summary>
        /// NotifyIcon的Open项。
        /// </summary>
        private void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            // The tray menu's Open item shows the window again and hides the tray icon.
            Visibility = Visibility.Visible;
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
            }

        }
        /// <summary>
        /// NotifyIcon的Exit项。
        /// </summary>

        private void MenuExit_OnClick(object sender, EventArgs e)
        {
            // Exit from the tray menu asks for confirmation only while a device is present, and
            // hides the tray icon before closing.
            if (IsDeviceOk)
            {
                if (MessageBox.Show(Global.currentLang.GetString(LANG_INDEX.Close_Tips), Global.currentLang.GetString(LANG_INDEX.MSG_CUSTION_TITLE), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    notifyIcon.Visible = false;
                    Close();
                }
            }
            else
            {
                notifyIcon.Visible = false;
                Close();
            }
            
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // RawInputHook.Test is called and focus moves to lvMenu, away from the capture box,
            // before the settings dialog opens.
            RawInputHook.Test();
            lvMenu.Focus();
            SettingWindow win = new SettingWindow(this, CheckResult);
            win.ShowDialog();
            // The dialog is modal, so this check runs after it closes: a pending NeedAssign state
            // becomes MultyDevice.
            if (CheckResult == CHECK_RESULT.NeedAssign)
            {
                CheckResult = CHECK_RESULT.MultyDevice;
            }
        }
        /// <summary>
        /// The minimise button sends the window to the tray, the same as minimising it.
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            lvMenu.Focus();
            InitialTray();
        }
        /// <summary>
        /// Close asks for confirmation only while a device is present; without a device the window
        /// closes at once.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (IsDeviceOk)
            {
                if (MessageBox.Show(Global.currentLang.GetString(LANG_INDEX.Close_Tips), Global.currentLang.GetString(LANG_INDEX.MSG_CUSTION_TITLE), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Close();
                }
            }
            else
            {
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Applies the current language: the font, the button texts, the nine lvMenu entries and
        /// the item lists of the mouse, media, system and profile combo boxes, each reset to its
        /// first item. It then shows either the configuration view or the "no device" view and
        /// rebuilds the buttons.
        /// </summary>
        private void LanguageChanged()
        {
           

            FontFamily = new FontFamily(Global.currentLang.GetFontName());
            
            lbNoDevice.Content = Global.currentLang.GetString(LANG_INDEX.No_Device);
            btnProfile.Content = string.Format("{0}", Global.currentLang.GetString(LANG_INDEX.Profile_Setting));
            btnReset.Content = string.Format("{0}", Global.currentLang.GetString(LANG_INDEX.Reset_To_Factory_Default));
            btnApply.Content = string.Format("{0}", Global.currentLang.GetString(LANG_INDEX.Apply));
            // On the first call lvMenu stays unbound, because Chkb_Checked binds it only once a
            // button check box is checked. On later calls it is rebound to the refreshed list.
            bool isFirstTime = (lvMenu.ItemsSource == null);
            lvMenu.ItemsSource = null;
            listMenu.Clear();
            // The order of these entries must match FUNCTION_MENU.
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Default));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Disable));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.User_Defined_Keys));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Mouse_Function));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Start_Program));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Multi_Media_Player));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Win_System_Function));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.Text_Input));
            listMenu.Add(Global.currentLang.GetString(LANG_INDEX.User_Configuration));
            if (!isFirstTime)
            {
                lvMenu.ItemsSource = listMenu;
            }
            this.cmbbProfile.Visibility = Visibility.Visible;
            this.tbProfile.Visibility = Visibility.Hidden;

            lbKbdFunction.Content = Global.currentLang.GetString(LANG_INDEX.User_Defined_Keys);
            lbMouseFunction.Content = Global.currentLang.GetString(LANG_INDEX.Mouse_Function);
            lbProgram.Content = Global.currentLang.GetString(LANG_INDEX.Start_Program);
            lbWebPage.Content = Global.currentLang.GetString(LANG_INDEX.Open_Webpage);
            lbMultyMedia.Content = Global.currentLang.GetString(LANG_INDEX.Multi_Media_Player);
            lbWinSystem.Content = Global.currentLang.GetString(LANG_INDEX.Win_System_Function);
            lbTextInput.Content = Global.currentLang.GetString(LANG_INDEX.Text_Input);
            lbProfileConfig.Content = Global.currentLang.GetString(LANG_INDEX.Select_User_Configuration);

            List<String> mouseBtn = new List<string>();
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Left_Click));
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Right_Click));
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Middle_Click));
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Double_Click));
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Forward));
            mouseBtn.Add(Global.currentLang.GetString(LANG_INDEX.Backward));
            cmbbMouseBtn.ItemsSource = mouseBtn;
            cmbbMouseBtn.SelectedIndex = 0;

            // The item order here is the index that btnApply_Click maps to a media code.
            // SetButtonLabelName maps that code back to the same label, so all three must change
            // together.
            List<String> mediaFunction = new List<string>();
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Previous));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Next));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Play_Pause));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Stop));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Mute));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Volume_Up));
            mediaFunction.Add(Global.currentLang.GetString(LANG_INDEX.Volume_Down));
            cmbbMultyMedia.ItemsSource = mediaFunction;
            cmbbMultyMedia.SelectedIndex = 0;

            // The same holds for this list: btnApply_Click turns each index into a param[0],
            // param[1] pair, and SetButtonLabelName turns the pair back into one of these labels.
            List<String> winSysFunction = new List<string>();
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Copy));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Cut));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Paste));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.New));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Window_Close));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Window_Maximize));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Window_Minimize));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Select_All));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Recover));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Unmake));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Refresh));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Switch_To_Right_Page));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Switch_To_Left_Page));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Close_Current_Page));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Windows_Notification_Centre));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Open_Task_View));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Show_Desktop));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Resource_Manager));
            winSysFunction.Add(Global.currentLang.GetString(LANG_INDEX.Lock_Windows));
            cmbbWinSystem.ItemsSource = winSysFunction;
            cmbbWinSystem.SelectedIndex = 0;

            List<String> profileConfigItem = new List<string>();
            profileConfigItem.Add(Global.currentLang.GetString(LANG_INDEX.Previous_Configuration));
            profileConfigItem.Add(Global.currentLang.GetString(LANG_INDEX.Next_Configuration));
            cmbbProfileConfig.ItemsSource = profileConfigItem;
            cmbbProfileConfig.SelectedIndex = 0;

            if (IsDeviceOk)
            {
                SetControlVisable(true);
                InitMouseButton(Global.currentProduct);
            }
            else
                SetControlVisable(false);

        }

        /// <summary>
        /// Opens the profile operations dialog under the profile button. Delete is enabled only
        /// when more than one profile exists. Every entry carries the selected combo index as its
        /// profile id.
        /// </summary>
        private void btnProfile_Click(object sender, RoutedEventArgs e)
        {
            Button btnSelectProfile = sender as Button;
            if (btnSelectProfile == null)
            {
                return;
            }
            lvMenu.Focus();
            int selectedProfileIndex = cmbbProfile.SelectedIndex;

            List<ContextMenuParam> menuParams = new List<ContextMenuParam>();
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Add, Global.currentLang.GetString(LANG_INDEX.Profile_New), selectedProfileIndex, true));
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Delete, Global.currentLang.GetString(LANG_INDEX.Delete), selectedProfileIndex, (Global.obscProfiles.Count>1)));
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Rename, Global.currentLang.GetString(LANG_INDEX.Rename), selectedProfileIndex, true));
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Copy, Global.currentLang.GetString(LANG_INDEX.Copy), selectedProfileIndex, true));
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Import, Global.currentLang.GetString(LANG_INDEX.Import), selectedProfileIndex, true));
            menuParams.Add(new ContextMenuParam((int)ProfileOperation.Export, Global.currentLang.GetString(LANG_INDEX.Export), selectedProfileIndex, true));
            int Top = 32; //dlg height
            int buttonHeight = 160;
            Point point = new Point(0, Top);
            point = btnSelectProfile.PointToScreen(point);
            // PointToScreen gives device pixels, while the dialog is placed in WPF units, so both
            // coordinates are scaled by 96 / DpiX. Example: at DpiX 144, a screen X of 300 becomes
            // 200.
            float scale;
            using (Drawing.Graphics graphics = Drawing.Graphics.FromHwnd(IntPtr.Zero))
                scale = graphics.DpiX;
            point.X = point.X * 96 / scale;
            point.Y = point.Y * 96 / scale;
            // Owner is set to this window, and contextParam refers to the profile button.
            ContextMenuDlg dlg = new ContextMenuDlg(point, menuParams, sender, buttonHeight) { ShowInTaskbar = false, Owner = this, contextParam = btnSelectProfile };
            dlg.ContextMenuClosed += this.ContextMenu_Closed;
            dlg.buttonClick += this.btnCustom_Click;
            dlg.Show();
        }
        private void ContextMenu_Closed(object sender)
        {
        }
        /// <summary>
        /// Receives the clicked entry from ContextMenuDlg; the entry's Tag holds the operation id
        /// and the profile index. A worker thread waits 20 ms and then queues the operation on the
        /// dispatcher, so it runs after this click handler has returned.
        /// </summary>
        public void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            MutiParam param = btn.Tag as MutiParam;
            Thread thread = new Thread(delegate()
            {
                Thread.Sleep(20);
                Task_OperateProfile(param);
            });
            thread.Start();
        }

        /// <summary>
        /// Runs one profile operation on the UI thread. A new profile gets an id equal to the count
        /// after ArrangeProfileId. It is saved through BackupHarddiskProfile, appended to
        /// obscProfiles and then selected.
        /// </summary>
        private void Task_OperateProfile(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate()
            {
                MutiParam param = obj as MutiParam;
                if (param != null)
                {
                    ProfileOperation operation = (ProfileOperation)param.id;
                    int profileId = param.context;
                    switch (operation)
                    {
                        case ProfileOperation.Add:
                            {
                                Global.ArrangeProfileId();
                                // The ids were renumbered just before, so Count is the next free
                                // index.
                                int newProfileId = Global.obscProfiles.Count;
                                ProfileParam businessProfile = new ProfileParam(newProfileId);
                                businessProfile.SetDefaultParam();

                                // Counts the names that contain the default name, and appends that
                                // count in brackets only when the exact name already exists.
                                // Example: with profiles "X" and "X (1)" and default name "X", the
                                // count is 2 and the new profile is named "X (2)".
                                int sameNameCount = 0;
                                bool increaseSame = false;
                                string baseName = businessProfile.Name;

                                foreach (var profile in Global.obscProfiles)
                                {
                                    if (profile.Name.Contains(baseName))
                                    {
                                        ++sameNameCount;
                                    }
                                    if (profile.Name.CompareTo(baseName) == 0)
                                    {
                                        increaseSame = true;
                                    }
                                }
                                if (increaseSame)
                                {
                                    businessProfile.Name = string.Format("{0} ({1})", baseName, sameNameCount);
                                }

                                Global.currentProduct.BackupHarddiskProfile(newProfileId, businessProfile);
                                Global.obscProfiles.Add(businessProfile);
                                Global.SelectedProfileId = Global.obscProfiles.Count - 1;
                            }
                            break;
                        // The last remaining profile is never deleted. After removal the ids are
                        // renumbered and the previous profile is selected, or the first one when
                        // index 0 was deleted. Example: deleting index 2 selects index 1.
                        case ProfileOperation.Delete:
                            {
                                if (Global.obscProfiles.Count <= 1)
                                {
                                    break;
                                }
                                // The object is removed from the list first, and then the stored
                                // copy is deleted by its old index.
                                Global.obscProfiles.Remove(Global.obscProfiles[profileId]);
                                Global.currentProduct.DeleteHarddiskProfile(profileId);
                                Global.ArrangeProfileId();
                                int index = profileId - 1;
                                if (index < 0)
                                {
                                    index = 0;
                                }
                                Global.SelectedProfileId = index;
                            }
                            break;
                        case ProfileOperation.Rename:
                            {
                                // Rename only opens the edit box. The name is saved in
                                // tbProfile_PreviewTextInput when Enter is pressed.
                                cmbbProfile.Visibility = Visibility.Hidden;
                                tbProfile.Visibility = Visibility.Visible;
                                // The edit box starts with the current name, all of it selected.
                                string profileName = Global.obscProfiles[profileId].Name;
                                tbProfile.Text = profileName;
                                tbProfile.Focus();
                                tbProfile.SelectAll();
                            }
                            break;
                        case ProfileOperation.Copy:
                            {
                                // The copy starts from default parameters, then takes the source
                                // profile's button parameters and the source name with the
                                // localised "Copy" suffix.
                                Global.ArrangeProfileId();
                                int newProfileId = Global.obscProfiles.Count;
                                ProfileParam businessProfile = new ProfileParam(newProfileId);
                                businessProfile.SetDefaultParam();
                                businessProfile.CopyBtnsParam(Global.obscProfiles[profileId]);

                                string newName = string.Format("{0} - {1}", Global.obscProfiles[profileId].Name, Global.currentLang.GetString(LANG_INDEX.Copy));
                                businessProfile.Name = newName;
                                businessProfile.ID = newProfileId;

                                Global.currentProduct.BackupHarddiskProfile(newProfileId, businessProfile);
                                Global.obscProfiles.Add(businessProfile);
                                Global.SelectedProfileId = newProfileId;
                            }
                            break;
                        // The chosen file is read as XML into a ProfileParam, renamed with an
                        // "Import" suffix and given the next free id before it is saved and
                        // selected.
                        case ProfileOperation.Import:
                            {
                                OpenFileDialog dialog = new OpenFileDialog();
                                dialog.RestoreDirectory = true;
                                dialog.InitialDirectory = Global.appDirectory;
                                dialog.DefaultExt = string.Format(".{0}", ProfileParam.FILE_EXT);
                                dialog.Filter = string.Format("Profile File|*.{0}", ProfileParam.FILE_EXT);
                                bool? dialogResult = dialog.ShowDialog();
                                if (dialogResult == true)
                                {
                                    Global.ArrangeProfileId();

                                    ProfileParam businessProfile = XMLHelper.DecodeXML<ProfileParam>(dialog.FileName);
                                    string profileName = businessProfile.Name;
                                    string newName = string.Format("{0} - {1}", profileName, Global.currentLang.GetString(LANG_INDEX.Import));
                                    businessProfile.Name = newName;
                                    int newProfileId = Global.obscProfiles.Count;
                                    businessProfile.ID = newProfileId;
                                   Global.currentProduct.BackupHarddiskProfile(newProfileId, businessProfile);
                                    Global.obscProfiles.Add(businessProfile);
                                    Global.SelectedProfileId = newProfileId;
                                }
                            }
                            break;
                        // Export writes the chosen profile as XML to the picked file; the profile
                        // list itself is not changed.
                        case ProfileOperation.Export:
                            {
                                SaveFileDialog dialog = new SaveFileDialog();
                                dialog.Title = "";
                                ProfileParam businessProfile = Global.obscProfiles[profileId];
                                dialog.FileName = businessProfile.Name;
                                dialog.DefaultExt = string.Format(".{0}", ProfileParam.FILE_EXT);
                                dialog.Filter = string.Format("Profile File|*.{0}", ProfileParam.FILE_EXT);
                                dialog.InitialDirectory = Global.appDirectory;
                                bool? dialogResult = dialog.ShowDialog();
                                if (dialogResult == true)
                                {
                                    XMLHelper.SaveObjAsXml<ProfileParam>(businessProfile, dialog.FileName);
                                }
                            }
                            break;
                    }

                }
            }).Completed += this.Task_OperateProfile_Completed;
        }

        public void Task_OperateProfile_Completed(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Restores default parameters for every button of the selected profile, saves the profile
        /// and redraws the buttons.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            lvMenu.Focus();
            Global.obscProfiles[Global.SelectedProfileId].SetDefaultParam();
            Global.currentProduct.BackupHarddiskProfile(Global.SelectedProfileId, Global.obscProfiles[Global.SelectedProfileId]);
            InitMouseButton(Global.currentProduct);
        }
        /// <summary>
        /// Builds a new parameter set for the checked button from the selected menu entry and its
        /// controls. It works on a clone, so the live entry stays untouched while the input is
        /// checked. Empty or out-of-range input returns before anything is stored.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            lvMenu.Focus();
            int functionId = lvMenu.SelectedIndex;
            // Nothing is done without a selected menu entry and a checked button.
            if (functionId < 0 || currentButtonId < 0)
            {
                return;
            }
            ProfileButtonParam btnParam = Global.obscProfiles[Global.SelectedProfileId].buttonsParam[currentButtonId];
            ProfileButtonParam newParam = Global.Clone<ProfileButtonParam>(btnParam);

            FUNCTION_MENU menu=(FUNCTION_MENU)functionId;
            switch (menu)
            {
                // defalut
                case FUNCTION_MENU.Default:
                    // Default restores this button's own mapping through SetDefault.
                    newParam.SetDefault(currentButtonId);
                    break;
                // no
                case FUNCTION_MENU.Disable:
                    {
                        // Disable stores function Off with all five param bytes zero.
                        newParam.param = new byte[5];
                        newParam.FunctionId = (int)FUNCTION_ID.Off;
                    }
                    break;
                // key board
                case FUNCTION_MENU.KeyboardFunction:
                    {
                        // Tag is set only after a key has been captured, so a null Tag means there
                        // is no combination yet. The keys go into param[0..3] and their count into
                        // param[4]. Example: two keys a and b give {a, b, 0, 0, 2}.
                        if ((tbKbdKey.Tag) == null)
                        {
                            return;
                        }
                        List<int> keys = tbKbdKey.Tag as List<int>;

                        newParam.param = new byte[5];
                        newParam.param[4] = (byte)keys.Count;
                        newParam.FunctionId = (int)FUNCTION_ID.CombineKey;

                        for (int i = 0; i < keys.Count; ++i)
                        {
                            newParam.param[i] = (byte)keys[i];
                        }
                        Global.DebugString(string.Format("temp={0}", newParam.param[0]));
                    }
                    break;
                // mouse function
                case FUNCTION_MENU.MouseFunction:
                    {
                        newParam.param = new byte[5];
                        // Indexes follow cmbbMouseBtn. Index 3 is double click, stored with this
                        // button's number plus one. Indexes 0 to 2 store 1 to 3, and 4 and 5 store
                        // their own values. param[0] is written after SetDefault, so the chosen
                        // value is the one stored.
                        int mouseBtnId = cmbbMouseBtn.SelectedIndex;
                        if (mouseBtnId == 3)
                        {
                            newParam.FunctionId = (int)FUNCTION_ID.DoubleClick;
                            newParam.param[0] = (byte)(currentButtonId + 1);
                        }
                        else
                        {
                            newParam.FunctionId = (int)FUNCTION_ID.MouseButton;
                            newParam.SetDefault(currentButtonId);
                            if (mouseBtnId < 3)
                            {
                                newParam.param[0] = (byte)(mouseBtnId + 1);
                            }
                            else
                            {
                                newParam.param[0] = (byte)(mouseBtnId);
                            }
                        }
                    }
                    break;
                // StartProgram
                case FUNCTION_MENU.StartProgram:
                    {
                        newParam.param = new byte[5];
                        // A program needs a chosen file path in btnProgram.Tag, and a web page
                        // needs non-empty text. Otherwise focus goes to the missing input and
                        // nothing is saved.
                        if (extend.Mode == EXTEND_FUNCTION.program)
                        {
                            string path = btnProgram.Tag as string;
                            if (path == null || path.ToString().CompareTo("") == 0)
                            {
                                btnProgram.Focus();
                                return;
                            }
                            newParam.FunctionId = (int)FUNCTION_ID.program;
                            newParam.Context = path;
                        }
                        else if (extend.Mode == EXTEND_FUNCTION.website)
                        {
                            if (tbWebPage.Text.CompareTo("") == 0)
                            {
                                tbWebPage.Focus();
                                return;
                            }
                            newParam.FunctionId = (int)FUNCTION_ID.website;
                            newParam.Context = tbWebPage.Text;
                        }
                    }
                    break;
                // Multimedia 
                case FUNCTION_MENU.MultiMediaPlayer:
                    {
                        newParam.param = new byte[5];
                        newParam.FunctionId = (int)FUNCTION_ID.MediaKeys;
                        // Each media index writes a fixed code into param[1]; an index outside 0
                        // to 6 stores nothing.
                        int mediaId = cmbbMultyMedia.SelectedIndex;
                        if (mediaId == 0)
                        {
                            newParam.param[1] = 0xB6;
                        }
                        else if (1 == mediaId)
                        {
                            newParam.param[1] = 0xB5; 
                        }
                        else if (2 == mediaId)
                        {
                            newParam.param[1] = 0xCD;
                        }
                        else if (3 == mediaId)
                        {
                            newParam.param[1] = 0xB7;
                        }
                        else if (4 == mediaId)
                        {
                            newParam.param[1] = 0xe2;
                        }
                        else if (5 == mediaId)
                        {
                            newParam.param[1] = 0xe9;
                        }
                        else if (6 == mediaId)
                        {
                            newParam.param[1] = 0xea;
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                // windows system
                case FUNCTION_MENU.WinSystemFunction:
                    {
                        newParam.param = new byte[5];
                        newParam.FunctionId = (int)FUNCTION_ID.CombineKey;
                        // Each index writes a fixed pair into param[0] and param[1] and leaves
                        // param[4] at 0. That zero makes SetButtonLabelName read the pair as a
                        // system function rather than a key list. An index outside 0 to 18 stores
                        // nothing.
                        int wSys = this.cmbbWinSystem.SelectedIndex;
                        if (wSys == 0)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 6;
                        }
                        else if (1 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 27;
                        }
                        else if (2 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 25;
                        }
                        else if (3 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 17;
                        }
                        else if (4 == wSys)
                        {
                            newParam.param[0] = 4;
                            newParam.param[1] = 61;
                        }
                        else if (5 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 82;
                        }
                        else if (6 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 16;
                        }
                        else if (7 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 4;
                        }
                        else if (8 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 28;
                        }
                        else if (9 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 29;
                        }
                        else if (10 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 62;
                        }
                        else if (11 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 43;
                        }
                        else if (12 == wSys)
                        {
                            newParam.param[0] = 3;
                            newParam.param[1] = 43;
                        }
                        else if (13 == wSys)
                        {
                            newParam.param[0] = 1;
                            newParam.param[1] = 26;
                        }
                        else if (14 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 4;
                        }
                        else if (15 == wSys)
                        {
                            newParam.param[0] = 4;
                            newParam.param[1] = 43;
                        }
                        else if (16 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 7;
                        }
                        else if (17 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 8;
                        }
                        else if (18 == wSys)
                        {
                            newParam.param[0] = 8;
                            newParam.param[1] = 15;
                        }
                        else 
                        {
                            return;
                        }
                    }
                    break;
                // text input
                case FUNCTION_MENU.TextInput:
                    {
                        newParam.param = new byte[5];
                        if (tbTextInput.Text.CompareTo("") == 0)
                        {
                            tbTextInput.Focus();
                            return;
                        }
                        newParam.FunctionId = (int)FUNCTION_ID.text;
                        string context = tbTextInput.Text;
                        // Text over 256 characters is cut back in the box itself, and the cut text
                        // is what gets stored.
                        if (context.Length > 256)
                        {
                            tbTextInput.Text = context.Substring(0, 256);
                        }
                        newParam.Context = tbTextInput.Text;
                    }
                    break;
                // profile configration
                case FUNCTION_MENU.UserConfiguration:
                    {
                        newParam.param = new byte[5];
                        // Index 0 maps to ProfileUp and index 1 to ProfileDown; RawInputCallback
                        // carries these out when the button is pressed.
                        int functionIndex = cmbbProfileConfig.SelectedIndex;
                        if (functionIndex == 0)
                        {
                            newParam.FunctionId = (int)FUNCTION_ID.ProfileUp;
                        }
                        else if (functionIndex == 1)
                        {
                            newParam.FunctionId = (int)FUNCTION_ID.ProfileDown;
                        }
                        else
                            return;
                    }
                    break;
            }
            // Stores only when Compare or CompareContext reports a difference. The new values are
            // copied into the live entry, and the left-button count is taken after that copy so it
            // sees the new mapping. Then this button's label and all enabled states are refreshed
            // and the profile is saved.
            if (!newParam.Compare(btnParam) || (!newParam.CompareContext(btnParam.Context)))
            {
                btnParam.Copy(newParam);
                int leftBtnCount = GetLeftButton();
                SetButtonLabelName(newParam, Global.currentProduct.buttonLabelParams[currentButtonId], leftBtnCount);
                SetLeftButton(leftBtnCount);
                Global.currentProduct.BackupHarddiskProfile(Global.SelectedProfileId, Global.obscProfiles[Global.SelectedProfileId]);
            }
        }

        /// <summary>
        /// Sets one button's label text from its function and param bytes. When no branch matches,
        /// the label keeps its previous text. A left-click button's label is enabled only when more
        /// than one button is mapped to left click; other mouse-button labels are enabled.
        /// </summary>
        public void SetButtonLabelName(ProfileButtonParam btnParam, ButtonLabelParam labelParam, int leftBtnCount)
        {
            FUNCTION_ID functionId=(FUNCTION_ID)btnParam.FunctionId;
            switch (functionId)
            {
                case FUNCTION_ID.Off:
                    {
                        labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Disable);
                    }
                    break;
                case FUNCTION_ID.MouseButton:
                    {
                        if (btnParam.param[0] == (byte)BUTTON_ID.leftButton)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Mouse_Left);
                            labelParam.IsEnabled = (leftBtnCount > 1);
                        }
                        else
                        {
                            labelParam.IsEnabled = true;
                            if (btnParam.param[0] == (byte)BUTTON_ID.rightButton)
                            {
                                labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Mouse_Right);
                            }
                            else if (btnParam.param[0] == (byte)BUTTON_ID.middleButton)
                            {
                                labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Mouse_Middle); 
                            }
                            else if (btnParam.param[0] == 4)
                            {
                                labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Forward);
                            }
                            else if (btnParam.param[0] == 5)
                            {
                                labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Backward);
                            }
                            else
                            {
                                labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Disable);
                            }
                        }
                    }
                    break;
                case FUNCTION_ID.DoubleClick:
                    {
                        labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Double_Click);
                    }
                    break;
                case FUNCTION_ID.CombineKey:
                    {
                        // When param[4] is 0, the entry is a fixed pair from the system function
                        // list, or a single key in param[1] when param[0] is 0. A non-zero
                        // param[4] is the number of captured keys, listed from param[0] onward.
                        if (btnParam.param[4] == 0)
                        {
                            if (1 == btnParam.param[0])
                            {
                                if (btnParam.param[1] == 6)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Copy);
                                }
                                else if (btnParam.param[1] == 27)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Cut);
                                }
                                else if (btnParam.param[1] == 25)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Paste);
                                }
                                else if (btnParam.param[1] == 17)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.New);
                                }
                                else if (btnParam.param[1] == 4)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Select_All);
                                }
                                else if (btnParam.param[1] == 28)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Recover);
                                }
                                else if (btnParam.param[1] == 29)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Unmake);
                                }
                                else if (btnParam.param[1] == 62)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Refresh);
                                }
                                else if (btnParam.param[1] == 43)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Switch_To_Right_Page);
                                }
                                else if (btnParam.param[1] == 26)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Close_Current_Page);
                                }
                            }
                            else if (3 == btnParam.param[0])
                            {
                                if (btnParam.param[1] == 43)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Switch_To_Left_Page);
                                }
                            }
                            else if (4 == btnParam.param[0])
                            {
                                if (btnParam.param[1] == 61)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Window_Close);
                                }
                                else if (btnParam.param[1] == 43)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Open_Task_View);
                                }
                            }
                            else if (8 == btnParam.param[0])
                            {
                                if (btnParam.param[1] == 4)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Windows_Notification_Centre);
                                }
                                else if (btnParam.param[1] == 7)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Show_Desktop);
                                }
                                else if (btnParam.param[1] == 8)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Resource_Manager);
                                }
                                else if (btnParam.param[1] == 15)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Lock_Windows);
                                }
                                else if (btnParam.param[1] == 82)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Window_Maximize);
                                }
                                else if (btnParam.param[1] == 16)
                                {
                                    labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Window_Minimize);
                                }
                            }
                            else if (0 == btnParam.param[0])
                            {
                                labelParam.Content = string.Format("{0}", KeysOperator.GetKeyString(btnParam.param[1]));
                            }
                        }
                        else
                        {
                            string btnParamStr = "";
                            // Joins the key names in stored order, for example "A + B".
                            for (int i = 0; i < btnParam.param[4]; i++)
                            {
                                string keyStr = string.Format("{0}", KeysOperator.GetKeyString(btnParam.param[i]));
                                if (btnParamStr.Length == 0)
                                {
                                    btnParamStr += keyStr;
                                }
                                else
                                {
                                    btnParamStr = string.Format("{0} + {1}", btnParamStr, keyStr);
                                }
                            }
                            labelParam.Content = btnParamStr;
                        }

                    }
                    break;
                case FUNCTION_ID.MediaKeys:
                    {
                        // These are the codes btnApply_Click writes for the media list, in the
                        // same order.
                        if (btnParam.param[1] == 0xB6)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Previous);
                        }
                        else if (btnParam.param[1] == 0xB5)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Next);
                        }
                        else if (btnParam.param[1] == 0xCD)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Play_Pause);
                        }
                        else if (btnParam.param[1] == 0xB7)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Stop);
                        }
                        else if (btnParam.param[1] == 0xE2)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Mute);
                        }
                        else if (btnParam.param[1] == 0xE9)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Volume_Up);
                        }
                        else if (btnParam.param[1] == 0xEA)
                        {
                            labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Volume_Down);
                        }
                    }
                    break;
                case FUNCTION_ID.program:
                    {
                        // Only the file name part of the program path is shown.
                        labelParam.Content = System.IO.Path.GetFileName(btnParam.Context); 
                    }
                    break;
                case FUNCTION_ID.website:
                case FUNCTION_ID.text:
                    {
                        // Web page and text entries show the stored Context itself.
                        labelParam.Content = btnParam.Context;
                    }
                    break;
                case FUNCTION_ID.ProfileUp:
                    {
                        labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Previous_Configuration); 
                    }
                    break;
                case FUNCTION_ID.ProfileDown:
                    {
                        labelParam.Content = Global.currentLang.GetString(LANG_INDEX.Next_Configuration); 
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts the buttons of the selected profile that are mapped to left click.
        /// SetButtonLabelName and SetLeftButton use the count to enable those labels only when
        /// there is more than one.
        /// </summary>
        public int GetLeftButton()
        {
            int count = 0;
            List<ProfileButtonParam> paramList = Global.obscProfiles[Global.SelectedProfileId].buttonsParam;
            foreach (ProfileButtonParam btnParam in paramList)
            {
                // Counts buttons mapped to MouseButton with param[0] leftButton, the left-click
                // pair. SetLeftButton uses the same test.
                if (btnParam.FunctionId == (byte)FUNCTION_ID.MouseButton && btnParam.param[0] == (byte)BUTTON_ID.leftButton)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Walks the profile entries and the product labels by the same index and stops when the
        /// labels run out. Left-click entries are enabled only when leftBtnCount is above one;
        /// every other label is enabled.
        /// </summary>
        public void SetLeftButton(int leftBtnCount)
        {
            List<ProfileButtonParam> paramList = Global.obscProfiles[Global.SelectedProfileId].buttonsParam;
            int index = 0;
            foreach (ProfileButtonParam btnParam in paramList)
            {
                if (index >= Global.currentProduct.buttonLabelParams.Count)
                {
                    return;
                }
                if (btnParam.FunctionId == (byte)FUNCTION_ID.MouseButton && btnParam.param[0] == (byte)BUTTON_ID.leftButton)
                {
                    if (leftBtnCount > 1)
                    {
                        Global.currentProduct.buttonLabelParams[index].IsEnabled = true;
                    }
                    else
                    {
                        Global.currentProduct.buttonLabelParams[index].IsEnabled = false;
                    }
                }
                else
                {
                    Global.currentProduct.buttonLabelParams[index].IsEnabled = true;
                }
                ++index;
            }
        }

        /// <summary>
        /// Called when Global reports a device change. The raw input hook state is updated only
        /// when the product object has changed. If a product is present and needs assigning, the
        /// settings dialog runs first; then the view is switched.
        /// </summary>
        public void DeviceChanged()
        {
            DeviceBase productOld = Global.currentProduct;
            CheckResult = Global.CheckProduct();
            if (productOld != Global.currentProduct)
            {
                SetRawInputHookStatus();
            }
            if (IsDeviceOk)
            {
                if (CheckResult == CHECK_RESULT.NeedAssign)
                {
                    SettingWindow win = new SettingWindow(this, CheckResult);
                    win.ShowDialog();
                    CheckResult = CHECK_RESULT.MultyDevice;
                }

                SetControlVisable(true);
                this.InitMouseButton(Global.currentProduct);
            }
            else
                SetControlVisable(false);
        }
        
        /// <summary>
        /// A different product selection only needs the buttons rebuilt.
        /// </summary>
        public void ProductSelectChanged()
        {
            InitMouseButton(Global.currentProduct);

        }


        /// <summary>
        /// Rebuilds one check box per device button on cvMouseButton. Each box is tagged with its
        /// index, labelled from the selected profile and placed at its label's stored position.
        /// lvMenu is unbound first, so no function can be chosen until a box is checked; a null
        /// device leaves the old boxes in place.
        /// </summary>
        public void InitMouseButton(DeviceBase device)
        {
            lvMenu.ItemsSource = null;
            if (device == null)
            {
                return;
            }
            cvMouseButton.Children.Clear();
            // The profile must hold at least buttonCount button entries, and the product at least
            // as many labels.
            List<ProfileButtonParam> paramList = Global.obscProfiles[Global.SelectedProfileId].buttonsParam;
            int buttonCount = device.buttonCount;
            int leftBtnCount = GetLeftButton();

            for (int index = 0; index < buttonCount; ++index)
            {
                CheckBox ckbBtn = new CheckBox();
                ckbBtn.Tag = index;
                ckbBtn.Style = (Style)this.FindResource("KeyButtonStyle");
                ckbBtn.Checked += Chkb_Checked;
                ckbBtn.Unchecked += Chkb_Checked;
                SetButtonLabelName(paramList[index], device.buttonLabelParams[index], leftBtnCount);
                ckbBtn.DataContext = device.buttonLabelParams[index];
                // For right-aligned labels, Left is measured from the canvas's right edge.
                if (device.buttonLabelParams[index].TextAlign == HorizontalAlignment.Right)
                {
                    Canvas.SetRight(ckbBtn, device.buttonLabelParams[index].Left);
                }
                else
                {
                    Canvas.SetLeft(ckbBtn, device.buttonLabelParams[index].Left);
                }
                Canvas.SetTop(ckbBtn, device.buttonLabelParams[index].Top);
                cvMouseButton.Children.Add(ckbBtn);
            }
        }

        /// <summary>
        /// Keeps at most one button checked. Checking a box unchecks the others, which runs this
        /// handler once for each of them; each such call finds the new box checked and clears the
        /// menu selection. After that, the menu is bound and currentButtonId is set. Unchecking the
        /// last checked box unbinds the menu and sets currentButtonId to -1.
        /// </summary>
        private void Chkb_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox curBox = sender as CheckBox;
            if (curBox == null)
            {
                return;
            }
            if (curBox.IsChecked == true)
            {
                foreach (var ctrl in cvMouseButton.Children)
                {
                    if (ctrl.GetType() == typeof(CheckBox) && ctrl != curBox)
                    {
                        ((CheckBox)ctrl).IsChecked = false;
                    }
                }
                lvMenu.ItemsSource = listMenu;
                currentButtonId = Convert.ToInt32(curBox.Tag);
            }
            else
            {
                bool bHasChecked = false;
                foreach (var ctrl in cvMouseButton.Children)
                {
                    if (ctrl.GetType() == typeof(CheckBox) && ctrl != curBox)
                    {
                        if (((CheckBox)ctrl).IsChecked == true)
                        {
                            bHasChecked = true;
                            break;
                        }
                    }
                }
                if (bHasChecked == false)
                {
                    lvMenu.ItemsSource = null;
                    currentButtonId = -1;
                }
                else
                {
                    lvMenu.SelectedIndex = -1;
                }
            }

        }

        /// <summary>
        /// Apply is shown only while a menu entry is selected, and SetFunctionController shows the
        /// matching function panel.
        /// </summary>
        private void lvMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lvContent = sender as ListView;
            if (lvContent == null)
            {
                return;
            }
            int functionId = lvContent.SelectedIndex;

            btnApply.Visibility = (functionId == -1) ? Visibility.Hidden : Visibility.Visible;
            SetFunctionController();

        }

        private void tbProfile_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tbName = sender as TextBox;
            if (tbName == null)
            {
                return;
            }
            string newInputString = e.Text;
            string profileName = tbName.Text;
            // Enter commits the new name, and an empty name is not saved. Leaving the box in any
            // other way discards the edit, see tbProfile_LostFocus.
            if (newInputString == "\r"&&profileName.CompareTo("")!=0)
            {
                int selectedProfileId = Global.SelectedProfileId;
                // The list is cloned, the name changed in the clone, and Global.obscProfiles
                // replaced by a further clone. The selected index is set again afterwards, and
                // only the renamed profile is saved. Nothing is stored when the name is unchanged.
                ObservableCollection<ProfileParam> profiles = Global.Clone<ObservableCollection<ProfileParam>>(Global.obscProfiles);
                if (profiles[selectedProfileId].Name.CompareTo(profileName) != 0)
                {
                    profiles[selectedProfileId].Name = profileName;
                    Global.obscProfiles = Global.Clone<ObservableCollection<ProfileParam>>(profiles);
                    Global.SelectedProfileId = selectedProfileId;
                    Global.currentProduct.BackupHarddiskProfile(selectedProfileId, Global.obscProfiles[selectedProfileId]);
                }
                cmbbProfile.Visibility = Visibility.Visible;
                tbName.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Losing focus only swaps back to the combo box; the text typed so far is not saved.
        /// </summary>
        private void tbProfile_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbName = sender as TextBox;
            if (tbName == null)
            {
                return;
            }
            cmbbProfile.Visibility = Visibility.Visible;
            tbName.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// A new profile selection clears the function menu, tells the product which profile is
        /// selected and rebuilds the buttons. A cleared selection or a missing product stops before
        /// that.
        /// </summary>
        private void cmbbProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lvMenu.ItemsSource = null;
            ComboBox profileCmbb = sender as ComboBox;
            if (profileCmbb == null || profileCmbb.SelectedIndex < 0)
            {
                return;
            }
            if (Global.currentProduct == null)
                return;
            Global.currentProduct.ProfileSelectedChanged(profileCmbb.SelectedIndex);
            InitMouseButton(Global.currentProduct);
        }

        /// <summary>
        /// Shows only the gdFunction column for the selected menu entry. The selected index minus 2
        /// picks the column, so Default, Disable and no selection hide all columns. Example:
        /// TextInput (7) shows column 5.
        /// </summary>
        private void SetFunctionController()
        {
            int selectedItem = lvMenu.SelectedIndex;
            int selectedIndex = selectedItem - 2;
            if (selectedIndex < 0)
            {
                foreach (ColumnDefinition colDef in gdFunction.ColumnDefinitions)
                {
                    colDef.Width = new GridLength(0d);
                }
            }
            else
            {
                int index = 0;
                foreach (ColumnDefinition colDef in gdFunction.ColumnDefinitions)
                {
                    if (index == selectedIndex)
                    {
                        colDef.Width = GridLength.Auto;
                    }
                    else
                    {
                        colDef.Width = new GridLength(0d);
                    }
                    ++index;
                }
            }
            // Choosing the keyboard function focuses the capture box and starts a new capture,
            // with recordKeys and the box text cleared.
            if (selectedItem == (int)FUNCTION_MENU.KeyboardFunction) // keyborad hook
            {
                Keyboard.Focus(tbKbdKey);
                tbKbdKey.Focus();
                this.recordKeys.Clear();
                this.tbKbdKey.Text = "";
            }
        }
        /// <summary>
        /// Program mode enables the file button and disables the web box; web page mode does the
        /// reverse and focuses the web box.
        /// </summary>
        private void ExtendMode_Changed(object sender, RoutedEventArgs e)
        {
            if (extend.Mode == EXTEND_FUNCTION.program)
            {
                this.btnProgram.IsEnabled = true;
                tbWebPage.IsEnabled = false;

            }
            else
            {
                this.btnProgram.IsEnabled = false;
                this.tbWebPage.IsEnabled = true;
                this.tbWebPage.Focus();
            }
        }
        
        /// <summary>
        /// Picks any file. The full path goes to Tag, which btnApply_Click reads, and the file name
        /// is shown on the button.
        /// </summary>
        private void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = Global.appDirectory;
            dialog.DefaultExt = ".*";
            dialog.Filter = "File|*.*";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                string path = dialog.FileName;
                string name = System.IO.Path.GetFileName(path);
                this.btnProgram.Content = name;
                this.btnProgram.Tag = path;
            }
        }
        /// <summary>
        /// Every key is marked handled, so keyboard input does not move the lvMenu selection.
        /// </summary>
        private void lvMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void lvMenu_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Hot keys are blocked in RawInputHook while the capture box has focus and released again
        /// on LostFocus.
        /// </summary>
        private void tbKbdKey_GotFocus(object sender, RoutedEventArgs e)
        {
            RawInputHook.BlockHotKeys(hwnd, true);
        }
        private void tbKbdKey_LostFocus(object sender, RoutedEventArgs e)
        {
            RawInputHook.BlockHotKeys(hwnd, false);
        }
        /// <summary>
        /// Checks the text that this input would produce, with the current selection replaced by
        /// the new text, and rejects it if it exceeds 256 characters. Example: 250 characters with
        /// 2 selected and 10 typed gives 258, so the input is dropped.
        /// </summary>
        private void tbTextInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tbInput = sender as TextBox;
            if (tbInput == null)
            {
                return;
            }
            string fillText = tbInput.Text.Remove(tbInput.SelectionStart, tbInput.SelectionLength).Insert(tbInput.SelectionStart, e.Text);
            int fillTextLength = fillText.Length;
            if (fillTextLength > 256)
            {
                e.Handled = true;
            }
        }
    }
}
