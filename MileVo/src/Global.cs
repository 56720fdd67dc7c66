/*
 * Holds the application's shared state as static members: paths, the settings file, languages, the
 * detected mouse product and the profiles the UI edits. InitParameters must run first, since it
 * fills the language list and the table of supported device classes that CheckProduct and
 * IsContainVidPid read. Plug and unplug records are queued by WaitForDeviceArrival and
 * WaitForDeviceRemove. A BackgroundWorker started by StartMonitorDevice polls that queue, and a
 * drain thread empties it and then raises DeviceChanged once on the window's dispatcher.
 * Properties the UI binds to raise StaticPropertyChanged with their own name.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.Serialization;

namespace MileVo
{
    /// <summary>
    /// What CheckProduct found. NoDevice and NotFound must stay the only values up to NotFound.
    /// </summary>
    public enum CHECK_RESULT
    {
        /// <summary>
        /// Returned when the scan finds no supported product; currentProduct is then set to null.
        /// </summary>
        NoDevice,
        NotFound,
        /// <summary>
        /// Returned when at most one supported class reports the first scanned device's packed
        /// VID/PID.
        /// </summary>
        DeviceReady,
        /// <summary>
        /// Returned when several supported classes share that VID/PID and config.ini names the
        /// series to use.
        /// </summary>
        MultyDevice,
        NeedAssign
    }

    public class Global
    {
        #region Member variable

        /// <summary>
        /// 資料來源
        /// </summary>
        public static ObservableCollection<ProfileParam> _obscProfiles = new ObservableCollection<ProfileParam>();

        /// <summary>
        /// 匯流排上所有的設備清單
        /// </summary>
        public static ObservableCollection<DeviceBase> allDevices = new ObservableCollection<DeviceBase>();

        /// <summary>
        /// Folder returned by the native GetAppDirectory; Data, Logging and config.ini are built
        /// under it with backslash separators.
        /// </summary>
        public static string appDirectory;

        public static string configFilePath;

        public static string dataDirectory;

        public static string swVersion;

        public static string currentProductName;

        /// <summary>
        /// Stays null until InitParameters runs; SaveLogFile skips writing the file while it is
        /// null or the folder is missing.
        /// </summary>
        public static string logDirectory;

        /// <summary>
        /// Backing field of currentLang; starts as a default Language, so reads before
        /// InitParameters get that object rather than null.
        /// </summary>
        public static Language _currentLang = new Language();

        /// <summary>
        /// Filled by GetLanguages; each Language's index argument equals its position in this list.
        /// </summary>
        public static List<Language> languages = new List<Language>();

        /// <summary>
        /// Result of the last CheckProduct scan; element 0 is the device the checks look at, and it
        /// may be replaced by a newly built class instance.
        /// </summary>
        public static List<DeviceBase> allProduct = new List<DeviceBase>();

        /// <summary>
        /// Packed VID/PID values with the VID in the high 16 bits, kept index-aligned with
        /// allSupportType; a value occurs more than once when several classes return it.
        /// </summary>
        public static List<uint> allSupportVidPid = new List<uint>();

        /// <summary>
        /// Device classes handed to ScanDevice, filled by GetAllSupportProduct in step with
        /// allSupportVidPid.
        /// </summary>
        private static List<Type> allSupportType = new List<Type>();

        /// <summary>
        /// Opened on config.ini by InitParameters and null before that, so CheckProduct and
        /// SetCurrentProduct need InitParameters to have run.
        /// </summary>
        public static CIniFileHandler ini;

        public static string[] cmdLine;

        private static int selectedProfileId = 0;

        /// <summary>
        /// One plug or unplug record: changeType is 0 for an arrival and 1 for a removal, as set by
        /// WaitForDeviceArrival and WaitForDeviceRemove.
        /// </summary>
        public struct DEVICE_CHANGE_PARAM
        {
            public int changeType;
            public uint vid;
            public uint pid;
            public int type;
            public DEVICE_CHANGE_PARAM(int _changeType, uint _vid, uint _pid, int _type)
            {
                changeType = _changeType;
                vid = _vid;
                pid = _pid;
                type = _type;
            }

            /// <summary>
            /// Records match on changeType, vid and pid; type is ignored, so the same device
            /// arriving with a different type still counts as a duplicate when the queue is
            /// thinned.
            /// </summary>
            public bool compare(DEVICE_CHANGE_PARAM param)
            {
                return (changeType == param.changeType && vid == param.vid && pid == param.pid);
            }
        }

        /// <summary>
        /// Shared by the enqueue methods and the drain thread; changes take queueDevChangedLock,
        /// and the drain thread swaps in a new Queue object, so code must read the field each time
        /// rather than keep a reference.
        /// </summary>
        public static Queue<DEVICE_CHANGE_PARAM> queueDevChangedParam = new Queue<DEVICE_CHANGE_PARAM>();
        private static readonly object queueDevChangedLock = new object();
        /// <summary>
        /// Created with the class; StartMonitorDevice wires its handlers and starts it.
        /// </summary>
        private static BackgroundWorker bkgwDeviceChange = new BackgroundWorker();

        /// <summary>
        /// Setting this to true ends the worker loop even without a cancellation request.
        /// </summary>
        public static bool exit = false;
        /// <summary>
        /// True while a drain thread runs; worker_ProgressChanged starts no new thread until it is
        /// false again.
        /// </summary>
        private static bool deviceChanging = false;


        // 按键Id
        public enum BUTTON_ID
        {
            /// <summary>
            /// Values 1 to 5 are the ones ProfileParam.SetDefaultParam writes into param[0], and
            /// ProfileButtonParam.SetDefault stores id + 1 in the same place.
            /// </summary>
            none = 0,
            leftButton = 1,
            rightButton = 2,
            middleButton = 3,
            backwardL = 4,
            forwardL = 5,
            backwardR = 6,
            forwardR = 7,
            dpiDown = 8,
            dpiUp = 9,
            scrollUp = 10,
            scrollDown = 11,
            scrollLeft = 12,
            scrollRight = 13,
            fnFunction = 14,
            bottomButton = 15,
            key16 = 16,
            key17 = 17
        }

        // 按键功能
        public enum FUNCTION_ID
        {
            /// <summary>
            /// Stored as a byte in ProfileButtonParam.FunctionId, so every value must stay below
            /// 256; the five param bytes carry the details for the chosen function.
            /// </summary>
            Off = 0,
            MouseButton = 0x01,
            DoubleClick = 0x02,
            TurboButton = 0x03,
            Wheel = 0x04,
            TurboWheel = 0x05,
            CombineKey = 0x06,
            PowerKeys = 0x07,
            MediaKeys = 0x08,
            VendorKey = 0x0A,
            TurboKey = 0x0B,
            MacroType1 = 0x0C,
            MacroType2 = 0x0D,
            MacroType3 = 0x0E,
            MacroType4 = 0x0F,
            DpiStageUp = 0x10,
            DpiStageDown = 0x11,
            DpiStageN = 0x12,
            DpiStageCycleUp = 0x13,
            DpiStageCycleDown = 0x14,
            DpiOTF1 = 0x15,
            DpiOTF2 = 0x16,
            ProfileUp = 0x17,
            ProfileDown = 0x18,
            ProfileN = 0x19,
            ProfileCycleUp = 0x1A,
            ProfileCycleDown = 0x1B,
            BrightnessUp = 0x1C,
            BrightnessDown = 0x1D,
            LightingMode = 0x1E,
            Cursor = 0x1F,
            TurboCursor = 0x20,
            CursorLineMode = 0x21,
            Controller = 0x40,
            Digitizer = 0x60,
            program = 0x70,
            website = 0x71,
            text = 0x72
        }

        public enum ExceptionType
        {
            DispatcherUnhandledException,   /*UI線程的異常*/
            ThreadUnhandledException,       /*線程的異常*/
            UnobservedTaskException         /*Task任務中的異常*/
        }

        #endregion

        #region Event function

        public delegate void LanguageSelectChangedEvent();

        /// <summary>
        /// A plain delegate field, not an event, so any assignment with = replaces all handlers;
        /// the currentLang setter calls it on every assignment.
        /// </summary>
        public static LanguageSelectChangedEvent LanguageChanged;

        /// <summary>
        /// WPF bindings to this class's static properties listen for an event with exactly this
        /// name and signature; the string passed in each raise must equal the property name.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static ObservableCollection<ProfileParam> obscProfiles
        {
            get { return _obscProfiles; }
            // Raises on every assignment, even when the same collection is assigned again.
            set
            {
                _obscProfiles = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("obscProfiles"));
            }
        }

        public static int SelectedProfileId
        {
            get { return selectedProfileId; }
            // Raises on every assignment, including an unchanged value, so CheckProduct and
            // SetCurrentProduct raise it twice when they clamp the selection to 0.
            set
            {
                selectedProfileId = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("SelectedProfileId"));
            }
        }

        /// <summary>
        /// Renumbers profiles so each ID equals its list position and moves the stored copy of each
        /// renumbered one. Example after removing ID 1 from [0,1,2,3]: index 1 holds ID 2, so
        /// stored profile 2 is deleted and it is saved as 1; index 2 holds ID 3, so 3 is deleted
        /// and it is saved as 2. currentProduct must be set whenever any ID differs from its
        /// position.
        /// </summary>
        public static void ArrangeProfileId()
        {
            int n = obscProfiles.Count;
            for (int i = 0; i < n; i++)
            {
                if (obscProfiles[i].ID != i)
                {
                    // The stored copy is keyed by the old ID, so it is deleted before ID is
                    // overwritten.
                    currentProduct.DeleteHarddiskProfile(obscProfiles[i].ID);
                    obscProfiles[i].ID = i;
                    currentProduct.BackupHarddiskProfile(i, obscProfiles[i]);
                }
            }
        }

        /// <summary>
        /// 輸出除錯字串
        /// </summary>
        /// <param name="values"></param>
        public static void DebugString(params string[] values)
        {
            // values must hold at least one string. ("a", "b") gives "[TgBrivoLor]a,b", and no line
            // break is added.
            string outmsg = "[TgBrivoLor]" + values[0];
            for (int i = 1; i < values.Length; i++)
                outmsg += ("," + values[i]);
            // Debugger.Log hands the text to an attached debugger; with none attached nothing is
            // shown.
            System.Diagnostics.Debugger.Log(0, null, outmsg);
        }

        /// <summary>
        /// object 深複製
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="RealObject"></param>
        /// <returns></returns>
        public static T Clone<T>(T RealObject)
        {
            // Deep copy made by writing the object to a memory stream with DataContractSerializer
            // and reading it back, so the result shares no objects with the input. T must be
            // serializable by that serializer, and members it skips, such as ProfileParam's
            // non-serialized PropertyChanged, come back empty.
            using (Stream stream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(stream, RealObject);
                // The stream must be rewound after writing, or ReadObject would start at its end
                // and fail.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Must run before the other members: it sets the paths, opens config.ini, loads the
        /// languages and builds the supported-class table. GetLanguages has to come before
        /// SetCurrentLanguage, which searches the list it fills.
        /// </summary>
        public static void InitParameters()
        {
            // The native call writes a null-terminated UTF-16 path into this 256-byte buffer;
            // PtrToStringUni reads up to the terminator, and the buffer is freed straight after.
            IntPtr dst = Marshal.AllocHGlobal(256);
            int len = 256;
            RawInputHook.GetAppDirectory(ref dst, ref len);
            appDirectory = Marshal.PtrToStringUni(dst);
            Marshal.FreeHGlobal(dst);
            configFilePath = string.Format("{0}\\config.ini", appDirectory);

            dataDirectory = string.Format("{0}\\Data", appDirectory);
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            logDirectory = string.Format("{0}\\Logging", appDirectory);
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
                
            configFilePath = string.Format("{0}\\config.ini", appDirectory);

            ini = new CIniFileHandler(configFilePath);
            GetLanguages();
            // Uses key CN when config.ini has no Language entry; a key with no matching Language
            // leaves currentLang at its default.
            SetCurrentLanguage(ini.GetValue("System", "Language", "CN"));

            //get version 
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            swVersion = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);

            // Builds allSupportType and allSupportVidPid, which CheckProduct scans with.
            GetAllSupportProduct();
        }

        /// <summary>
        /// 檢查連接的產品
        /// </summary>
        /// <returns></returns>
        public static CHECK_RESULT CheckProduct()
        {
            // Starts as NoDevice, which is what comes back when the scan finds nothing.
            CHECK_RESULT flagReturn = CHECK_RESULT.NoDevice;
            // Rebuilt on every call; ScanDevice refills it using allSupportType and the current
            // language.
            allProduct.Clear();

            var pIndexes = new List<int>();

            UsbHidDeviceBase.ScanDevice(ref allProduct, allSupportType, ref pIndexes, currentLang);
            if (allProduct.Count == 0)
            {
                // Only currentProduct is cleared; obscProfiles and the selection keep their
                // values.
                currentProduct = null;
            }
            else
            {
                //1.列舉匯流匯流排上所有的連接的對應VID,PID的裝置
                int countVidPid = 0;
                // Counts how many supported classes report the first device's packed VID/PID.
                // Example: if two classes both return that value, the count is 2 and the series
                // has to come from config.ini.
                foreach (uint vidpid in allSupportVidPid)
                {
                    if (allProduct[0].GetVidPid() == vidpid)
                        countVidPid++;
                }
                // Only element 0 is examined here; the other scanned devices matter only to the
                // replacement check below.
                DeviceBase device = allProduct[0];
                //2.如果有二台以上的裝置，檢查config.ini
                if (countVidPid > 1)
                {
                    string sAssignProduct = ini.GetValue("System", "AssignProduct", "");
                    // With no series assigned, a NovaBt instance stands in and NeedAssign is
                    // returned.
                    if (sAssignProduct.CompareTo("") == 0)
                    {
                        device = new NovaBt(currentLang);
                        flagReturn = CHECK_RESULT.NeedAssign;
                    }
                    else
                    {
                        // Within a series, the Wl class is chosen when the device's VID and PID
                        // equal that class's static vid and pid, else the Bt class. A name
                        // matching none of the three series keeps the scanned instance but still
                        // reports MultyDevice.
                        if (sAssignProduct.CompareTo("LUNA Series") == 0)
                        {
                            if (device.VID == LunaWl.vid && device.PID == LunaWl.pid)
                            {
                                device = new LunaWl(currentLang);//wl 
                            }
                            else
                            {
                                device = new LunaBt(currentLang);
                            }
                        }
                        else if (sAssignProduct.CompareTo("GRAVI Series") == 0)
                        {
                            if (device.VID == GraviWl.vid && device.PID == GraviWl.pid)
                            {
                                device = new GraviWl(currentLang);//wl 
                            }
                            else
                            {
                                device = new GraviBt(currentLang);
                            }
                        }
                        else if (sAssignProduct.CompareTo("NOVA Series") == 0)
                        {
                            if(device.VID == NovaWl.vid && device.PID == NovaWl.pid)
                            {
                                device = new NovaWl(currentLang);//wl 
                            }
                            else
                            {
                                device = new NovaBt(currentLang);
                            }
                        }
                        flagReturn = CHECK_RESULT.MultyDevice;
                    }
                    // Replaces the scanned instance so later reads of allProduct[0] see the chosen
                    // class.
                    allProduct[0] = device;//assigned.
                }
                else //3.匯流排上只有一個滑鼠.
                {
                    flagReturn = CHECK_RESULT.DeviceReady;
                }

                bool InContainDevice = false;
                //4.檢查是否裝置有被抽换
                if (currentProduct != null)
                {
                    // If the loaded product's VID/PID is still among the scanned devices, the
                    // method returns here, so the current product and the edited profiles are kept
                    // rather than reloaded.
                    foreach (var dev in allProduct)
                    {
                        if (dev.VID == currentProduct.VID && dev.PID == currentProduct.PID)
                        {
                            InContainDevice = true;
                        }
                    }
                    if (InContainDevice)
                    {
                        return flagReturn;
                    }
                }

                // Compares references, so a different instance with the same IDs still counts as a
                // change and reloads the profiles.
                if (currentProduct != device)
                {
                    currentProduct = device;

                    //5.初始化
                    currentProduct.CreateDataDirectory(dataDirectory);
                    ObservableCollection<ProfileParam> hdProfiles;
                    currentProduct.GetHardDiskProfile(out hdProfiles);
                    //new user product.
                    if (hdProfiles.Count == 0)
                    {
                        // A product with no stored profiles gets one default profile, ID 0, named
                        // Profile1, with five mouse-button entries.
                        ProfileParam tmp = new ProfileParam(0);
                        tmp.SetDefaultParam();
                        hdProfiles.Add(tmp);
                    }

                    // The UI edits a deep copy, so hdProfiles stays as it was read from storage.
                    obscProfiles = Clone(hdProfiles);
                    SelectedProfileId = currentProduct.GetSelectedProfileId();
                    // Example: the device reports profile 3 but only two profiles exist, so the
                    // selection becomes 0.
                    if (SelectedProfileId >= obscProfiles.Count)
                        SelectedProfileId = 0;
                }
            }

            return flagReturn;
        }

        /// <summary>
        /// Writes the chosen series to config.ini on every call, then builds that series' Bt class,
        /// loads its stored profiles the same way CheckProduct does and raises
        /// ProductSelectChanged. If a product is loaded and the name equals the previous setting
        /// (the default counts when the key is missing), it returns after the write without
        /// reloading.
        /// </summary>
        public static void SetCurrentProduct(string product)
        {
            string curproduct = ini.GetValue("System", "AssignProduct", "NOVA Series");
            ini.SetValue("System", "AssignProduct", product);

            if (currentProduct != null)
            {
                if (curproduct.CompareTo(product) == 0)
                    return;
            }

            // Any name other than the first two builds NovaBt; no Wl class is chosen here.
            if (product.CompareTo("LUNA Series") == 0)
            {
                currentProduct = new LunaBt(currentLang);
            }
            else if (product.CompareTo("GRAVI Series") == 0)
            {
                currentProduct = new GraviBt(currentLang);
            }
            else
            {
                currentProduct = new NovaBt(currentLang);
            }

            currentProduct.CreateDataDirectory(dataDirectory);
            ObservableCollection<ProfileParam> hdProfiles;
            currentProduct.GetHardDiskProfile(out hdProfiles);
            //new user product.
            if (hdProfiles.Count == 0)
            {
                ProfileParam tmp = new ProfileParam(0);
                tmp.SetDefaultParam();
                hdProfiles.Add(tmp);
            }
            obscProfiles = Clone(hdProfiles);
            SelectedProfileId = currentProduct.GetSelectedProfileId();
            if (SelectedProfileId >= obscProfiles.Count)
                SelectedProfileId = 0;
            productImg = currentProduct.Img;

            //指示前端產品列表需要更新
            ProductSelectChanged?.Invoke();
        }

        public static Language currentLang
        {
            get { return _currentLang; }
            // Every assignment calls LanguageChanged and then raises StaticPropertyChanged, even
            // for the same Language. A product already loaded keeps the Language it was given when
            // it became currentProduct.
            set
            {
                _currentLang = value;  
                if(LanguageChanged != null)
                    LanguageChanged.Invoke();
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("currentLang"));
            }
        }
        /// <summary>
        /// Builds a Language from each resource stream, passing the count so far as its index, and
        /// sets a font name for the CN, EN and JP keys; other keys keep the font Language gives
        /// them. Each call appends another set to languages.
        /// </summary>
        private static void GetLanguages()
        {
            List<Stream> resStreams;

            Language.GetLangResource(out resStreams);

            foreach (var stream in resStreams)
            {
                var lang = new Language(stream, languages.Count);
                if (lang.langKey.CompareTo("CN") == 0)
                {
                    lang.SetFontName("阿里巴巴普惠体");
                }
                else if (lang.langKey.CompareTo("EN") == 0)
                {
                    lang.SetFontName("Arial");
                }
                else if (lang.langKey.CompareTo("JP") == 0)
                {
                    lang.SetFontName("MS Gothic");
                }

                languages.Add(lang);
            }
        }

        /// <summary>
        /// Takes the first Language whose key is exactly equal (case-sensitive); with no match
        /// nothing changes and no event is raised.
        /// </summary>
        public static void SetCurrentLanguage(string langKey)
        {
            foreach (var res in languages)
            {
                if (res.langKey == langKey)
                {
                    currentLang = res;
                    break;
                }
            }
        }

        /// <summary>
        /// 產品圖像
        /// </summary>
        private static string _productImg;
        public static string productImg
        {
            get { return _productImg; }
            // Raises only when the string actually changes.
            set
            {
                if (_productImg != value)
                {
                    _productImg = value;
                    StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("productImg"));
                }
            }
        }

        private static DeviceBase _currentProduct = null;
        /// <summary>
        /// On a new instance, hands it currentLang and copies its Img into productImg; assigning
        /// null leaves productImg as it was, and assigning the same instance does nothing.
        /// </summary>
        public static DeviceBase currentProduct
        {
            get { return _currentProduct; }
            set
            {
                if (_currentProduct != value)
                {
                    _currentProduct = value;
                    if (_currentProduct != null)
                    {
                        _currentProduct.lang = currentLang;
                        productImg = value.Img;
                    }

                    StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("currentProduct"));
                }
            }
        }

        /// <summary>
        /// 取得所有有支持匹類型(根據支持的VID和PID)
        /// </summary>
        public static void GetAllSupportProduct()
        {
            // Scans every concrete type in this assembly; a type counts when DeviceBase is on its
            // base chain, DeviceBase itself included if it is not abstract. Each is built with its
            // parameterless constructor only to call its public GetVidPid, which must return a
            // uint; classes returning 0 are left out. Each call appends again.
            foreach (var clas in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (clas.IsAbstract)
                    continue;

                Type t = clas;
                // Climbs until DeviceBase or the root type; afterwards t equals DeviceBase only
                // for types derived from it.
                while ((null != t.BaseType) && (t != typeof(DeviceBase)))
                    t = t.BaseType;

                if (t == typeof(DeviceBase))
                {
                    object obj = clas.Assembly.CreateInstance(clas.FullName, true);
                    if (obj == null)
                        continue;
                    MethodInfo MethodGetVidPid = clas.GetMethod("GetVidPid");
                    if (MethodGetVidPid == null)
                        continue;
                    uint vidpid = (UInt32)MethodGetVidPid.Invoke(obj, null);
                    if (vidpid != 0)
                    {
                        allSupportType.Add(clas);
                        allSupportVidPid.Add(vidpid);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the IDs the same way the table holds them: vid 0x1234 and pid 0x5678 give
        /// 0x12345678.
        /// </summary>
        public static bool IsContainVidPid(UInt16 vid, UInt16 pid)
        {
            uint tmp = vid;
            tmp <<= 16;
            tmp |= pid;
            return allSupportVidPid.Contains(tmp);
        }

        /// <summary>
        /// Returns false when no product is loaded; otherwise both IDs must match the loaded
        /// product.
        /// </summary>
        public static bool IsCurrentProduct(UInt16 vid, UInt16 pid)
        {
            if (currentProduct == null)
            {
                return false;
            }
            return ((currentProduct.VID == vid) && (currentProduct.PID == pid));
        }

        #endregion

        #region Helper function

        /// <summary>
        /// Waits mm milliseconds. On managed thread 1, which this code treats as the UI thread, it
        /// loops pumping the dispatcher through DoEvents so the window keeps responding, and mm of
        /// 0 or less still pumps once. On other threads it sleeps, and mm of 0 or less returns at
        /// once.
        /// </summary>
        public static void Delay(Int32 mm)
        {
            if(Thread.CurrentThread.ManagedThreadId == 1)
            {
                if (mm <= 0)
                {
                    DispatcherHelper.DoEvents();
                    return;
                }

                DateTime starttime = DateTime.Now;
                // Compares wall-clock DateTime.Now values, so the loop ends once mm milliseconds
                // of clock time have passed.
                while (starttime.AddMilliseconds(mm) > DateTime.Now)
                {
                    DispatcherHelper.DoEvents();
                }
            }
            else//防止電腦CPU 100%
            {
                if(mm > 0)
                   Thread.Sleep(mm);
            }
        }

        #endregion

        #region BackgroundWorker
        /// <summary>
        /// Window whose Dispatcher runs the DeviceChanged handlers; set by StartMonitorDevice.
        /// </summary>
        public static MainWindow mainWnd;

        /// <summary>
        /// Call once: each call adds another copy of the three handlers, and RunWorkerAsync throws
        /// while the worker is still busy.
        /// </summary>
        public static void StartMonitorDevice(MainWindow win)
        {
            mainWnd = win;

            bkgwDeviceChange.WorkerSupportsCancellation = true;
            bkgwDeviceChange.WorkerReportsProgress = true;
            bkgwDeviceChange.DoWork += new DoWorkEventHandler(worker_DoWork);
            bkgwDeviceChange.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            bkgwDeviceChange.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            bkgwDeviceChange.RunWorkerAsync();
        }

        /// <summary>
        /// Requests cancellation and then waits, polling every 100 ms through Delay, until the
        /// worker has finished; DoWork checks the flag once per pass, so the wait lasts about one
        /// pass.
        /// </summary>
        public static void StopMonitorDevice()
        {
            if (bkgwDeviceChange != null && bkgwDeviceChange.IsBusy)
            {
                if (bkgwDeviceChange.WorkerSupportsCancellation)
                    bkgwDeviceChange.CancelAsync();
                while ((bkgwDeviceChange.IsBusy))
                {
                    Delay(100);
                }

            }
        }

        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Each pass reports the queue length as the progress value, which
            // worker_ProgressChanged only reads as zero or not zero.
            while (!worker.CancellationPending && !exit)
            {
                worker.ReportProgress(queueDevChangedParam.Count, 0);
                HighPrecisionTimer.Sleep(100);
            }
        }

        /// <summary>
        /// Starts at most one drain thread: it returns when the reported count was 0 or a drain is
        /// already running.
        /// </summary>
        private static void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0 || deviceChanging)
                return;

            deviceChanging = true;
            Thread thread = new Thread(new ThreadStart(
                    () =>
                    {
                        // Each pass, under the lock, drops records equal under compare to an
                        // earlier one, keeps the rest in their order, then removes the head.
                        // Example: [arrive A, arrive A, remove A] becomes [arrive A, remove A],
                        // loses arrive A, and the next pass empties it. Records are discarded
                        // without being read, and ones added meanwhile are absorbed by the same
                        // run.
                        while (queueDevChangedParam.Count > 0)
                        {
                            lock (queueDevChangedLock)
                            {
                                List<DEVICE_CHANGE_PARAM> list = new List<DEVICE_CHANGE_PARAM>();
                                foreach (DEVICE_CHANGE_PARAM param in queueDevChangedParam)
                                {
                                    bool compared = false;
                                    foreach (DEVICE_CHANGE_PARAM param2 in list)
                                    {
                                        if (param.compare(param2))
                                        {
                                            compared = true;
                                            break;
                                        }    
                                    }
                                    if (!compared)
                                        list.Add(param);
                                }
                                // A new Queue replaces the field; producers lock the same object,
                                // so none can enqueue into the old queue during the swap.
                                queueDevChangedParam = new Queue<DEVICE_CHANGE_PARAM>(list);
                                if (queueDevChangedParam.Count > 0)
                                    queueDevChangedParam.Dequeue();
                            }
                        }
                        // Dispatcher.Invoke waits until the handlers finish on the UI thread, so
                        // deviceChanging stays true through them and one DeviceChanged call covers
                        // the whole batch.
                        mainWnd.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        if (DeviceChanged != null)
                                            DeviceChanged.Invoke();
                                    }
                                    ));
                        // Cleared only when this thread is done, so one drain thread runs at a time.
                        deviceChanging = false;
                    }
                    ));
            thread.IsBackground = true;
            // A background thread does not keep the process alive; the apartment must be set
            // before Start, as SetApartmentState requires.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private static void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        #endregion
        #region 设备插拔回调前端函数

        public delegate void DeviceChangedEvent();
        /// <summary>
        /// Called on mainWnd's dispatcher after a batch of queued plug records has been drained.
        /// </summary>
        public static DeviceChangedEvent DeviceChanged;
        /// <summary>
        /// Raised at the end of SetCurrentProduct, after the new product and its profiles are
        /// loaded.
        /// </summary>
        public static ProductSelectChangedEvent ProductSelectChanged;
        public delegate void ProductSelectChangedEvent();

        /// <summary>
        /// Queues an arrival record under the lock and returns at once; the monitor later raises
        /// DeviceChanged.
        /// </summary>
        public static void WaitForDeviceArrival(MainWindow win, UInt32 vid, UInt32 pid, int type = 0)
        {
            lock (queueDevChangedLock)
                queueDevChangedParam.Enqueue(new DEVICE_CHANGE_PARAM(0, vid, pid, type));
        }

        /// <summary>
        /// Same as WaitForDeviceArrival but queues changeType 1, a removal.
        /// </summary>
        public static void WaitForDeviceRemove(MainWindow win, UInt32 vid, UInt32 pid, int type = 0)
        {
            lock (queueDevChangedLock)
                queueDevChangedParam.Enqueue(new DEVICE_CHANGE_PARAM(1, vid, pid, type));
        }

        #endregion

        #region 取得应用程序级异常日志内容

        /// <summary>
        /// Always sends a debug line first, then writes a UTF-8 text file named after the current
        /// time to the second; with logDirectory unset or missing it stops after the debug line.
        /// FileMode.Create truncates, so a second exception logged within the same second replaces
        /// the file.
        /// </summary>
        public static void SaveLogFile(Exception e, ExceptionType type)
        {
            DebugString(new string[] { string.Format("logging : ExceptionType= {0} , error={1}", type, e.Message) });
            if (logDirectory == null || !Directory.Exists(logDirectory))
                return;

            System.DateTime now = DateTime.Now;
            var log = string.Format(@"{0}\{1}.txt", logDirectory, now.ToString("yyyyMMdd_HHmmss"));     
            using (var fs = new FileStream(log, FileMode.Create))
            {
                var utf8Enc = new UTF8Encoding();
                #region Write content to log file.

                // Writes one entry: the text, optionally with a four-space prefix, followed by
                // CRLF.
                var write = new Action<string, bool>((src,indent) => {
                    // A stack trace is null for an exception that was never thrown, such as the
                    // AggregateException of an unobserved task; it is written as a blank line.
                    src = src ?? string.Empty;
                    if(indent)
                    {
                        // Without RegexOptions.Multiline, ^ matches once at the start, so the four
                        // spaces go before the first line of the text.
                        src = Regex.Replace(src, @"^", "    ");
                    }
                    var info = utf8Enc.GetBytes(src);
                    fs.Write(info, 0, info.Length);
                    info = utf8Enc.GetBytes("\r\n");
                    fs.Write(info, 0, info.Length);
                });
                write("错误信息:", false);
                write(e.Message, true);
                write("调用堆栈:", false);
                write(e.StackTrace, true);
                // Only the first level of inner exception is written; deeper levels are left out.
                if (e.InnerException != null)
                {
                    write("内部错误信息:", false);
                    write(e.InnerException.Message, true);
                    write("内部错误调用堆栈:", false);
                    write(e.InnerException.StackTrace, true);
                }

                fs.Close();
                #endregion
            }
        }

        #endregion
    }
}
