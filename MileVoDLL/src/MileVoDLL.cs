/*
 * Wraps the Win32 private-profile INI calls and loads UI text tables from resources embedded in
 * the assembly. CIniFileHandler binds one INI path at construction for GetValue, SetValue and
 * DeleteSection, while getKeys and getCategories take their own path argument. GetLangResource
 * collects resource streams, and each one can be passed to the Language constructor. Initial
 * parses a stream of length-prefixed UTF-16 strings: a key, a display name, a 32-bit count, then
 * that many key/text pairs. GetString and MergeString look these texts up by LANG_INDEX member
 * name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace MileVo
{
    public class CIniFileHandler
    {
#region externals
        /// <summary>
        /// The result buffer is declared as a string, and the callers below read the returned text
        /// from that same string after the call.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW",
            ExactSpelling = true, CharSet = CharSet.Unicode,
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        static extern int
        GetPrivateProfileString(string lpAppName,
                                string lpKeyName, 
                                string lpDefault,
                                string lpReturnString,
                                int nSize,
                                string lpFilename);
        /// <summary>
        /// Per the API, a null key deletes the whole section and a null string deletes the key;
        /// DeleteSection and SetValue rely on this.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW",
            ExactSpelling = true, CharSet = CharSet.Unicode,
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        static extern int
        WritePrivateProfileString(string lpAppName,
                                  string lpKeyName,
                                  string lpString,
                                  string lpFilename);

#endregion

#region private const
        /// <summary>
        /// Number of trailing entries dropped after splitting a name list on '\0'. For example,
        /// "a\0b\0\0" followed by spaces splits into "a", "b", "", and the spaces; removing the
        /// last two leaves "a" and "b".
        /// </summary>
        private const int NULL_COUNT = 2;
        /// <summary>
        /// Buffer sizes are in characters; the API truncates any result that does not fit.
        /// </summary>
        private const int GET_VALSTR_LENGTH = 1024;
        private const int GET_KEYSTR_LENGTH = 1024 * 32;
        private const int GET_CATSTR_LENGTH = 1024 * 64;
#endregion
        /// <summary>
        /// INI path used by the instance methods GetValue, SetValue and DeleteSection.
        /// </summary>
        private string iniFile;
        public CIniFileHandler(string filename)
        {
            iniFile = filename;
        }

        private string getIniFileString(string iniFile,
                                        string category,
                                        string key)
        {
            // Space-filled buffer; the API writes the value followed by a null, so only the text
            // before the first '\0' is kept, and a missing key yields the "" default.
            string sb = new string(' ', GET_VALSTR_LENGTH);
            GetPrivateProfileString(category, key, "", sb, GET_VALSTR_LENGTH, iniFile);
            /* Ignore everything after the terminating null character */
            return sb.Split('\0')[0];
        }

        /// <summary>
        /// Same as the overload above, except a missing key returns sDefault.
        /// </summary>
        private string getIniFileString(string iniFile,
                                               string category,
                                               string key,
                                               string sDefault)
        {
            string sb = new string(' ', GET_VALSTR_LENGTH);
            GetPrivateProfileString(category, key, sDefault, sb, GET_VALSTR_LENGTH, iniFile);
            return sb.Split('\0')[0];
        }

        /// <summary>
        /// A null key makes the API list every key of the section, and the iniFile parameter is
        /// used instead of the field.
        /// </summary>
        public List<string> getKeys(string iniFile,
                                           string category)
        {
            string sb = new string(' ', GET_KEYSTR_LENGTH);
            /* Get category key list */
            GetPrivateProfileString(category, null, null, sb, GET_KEYSTR_LENGTH, iniFile);
            List<string> li = new List<string>(sb.Split('\0'));
            /* Remove null strings */
            li.RemoveRange(li.Count - NULL_COUNT, NULL_COUNT);
            return li;
        }

        /// <summary>
        /// A null section and key make the API list every section name in the file.
        /// </summary>
        public List<string> getCategories(string iniFile)
        {
            string sb = new string(' ', GET_CATSTR_LENGTH);
            /* Gets the category */
            GetPrivateProfileString(null, null, null, sb, GET_CATSTR_LENGTH, iniFile);
            List<string> li = new List<string>(sb.Split('\0'));
            /* Remove null strings */
            li.RemoveRange(li.Count - NULL_COUNT, NULL_COUNT);
            return li;
        }

        public string GetValue(string category,string key)
        {
            return getIniFileString(iniFile, category, key);
        }
        public string GetValue(string category, string key,string sDefault)
        {
            return getIniFileString(iniFile, category, key,sDefault);
        }

        /// <summary>
        /// A null value removes the key, per the WritePrivateProfileString rules above.
        /// </summary>
        public void SetValue(string category, string key, string value)
        {
            WritePrivateProfileString(category, key, value, iniFile);
        }

        public void DeleteSection(string category)
        {
            // Because the key is null, the whole section is deleted and "" is not written.
            WritePrivateProfileString(category, null, "", iniFile);
        }
    }

    /// <summary>
    /// Language converts these members with ToString to find their texts, so renaming a member
    /// changes the key that each resource table must contain.
    /// </summary>
    public enum LANG_INDEX
    {
        None = -1,
        Open,
        Help,
        Minimize,
        Maximize,
        Close,
        Exit,
        Left_Click,
        Right_Click,
        Middle_Click,
        Forward,
        Backward,
        Scroll_Up,
        Scroll_Down,
        Default,
        Disable,
        User_Defined_Keys,
        Mouse_Function,
        Start_Program,
        Multi_Media_Player,
        Win_System_Function,
        Text_Input,
        User_Configuration,
        Apply,
        Reset_To_Factory_Default,
        Save,
        Open_Webpage,
        Win_Shortcut_Key,
        Select_User_Configuration,
        Mouse_Left,
        Mouse_Right,
        Mouse_Middle,
        Double_Click,
        Scroll_Left,
        Scroll_Right,
        Previous,
        Next,
        Play_Pause,
        Stop,
        Mute,
        Volume_Up,
        Volume_Down,
        Calculator,
        Open_Calculator,
        My_Computer,
        Previous_Configuration,
        Next_Configuration,
        Profile_Setting,
        Profile_New,
        Delete,
        Rename,
        Copy,
        Import,
        Export,
        Language,
        Mode_Selection,
        Model_Selection,
        Cut,
        Paste,
        New,
        Select_All,
        Window_Close,
        Window_Maximize,
        Window_Minimize,
        Recover,
        Unmake,
        Refresh,
        Switch_To_Right_Page,
        Switch_To_Left_Page,
        Close_Current_Page,
        Windows_Notification_Centre,
        Open_Task_View,
        Show_Desktop,
        Resource_Manager,
        Lock_Windows,
        Version,
        Close_Tips,
        No_Device,
        NOVAXY3,
        NOVAXY4,
        NOVAXY5,
        NOVAXY6,
        NOVAXY7,
        MSG_CUSTION_TITLE,
    };

    public class Language
    {
        public string langKey;
        public string Name;
        public int index;
        /// <summary>
        /// Maps LANG_INDEX member names to display text; only Initial fills it.
        /// </summary>
        private Dictionary<string, string> langParams = new Dictionary<string, string>();
        /// <summary>
        /// Font name kept only for callers of GetFontName; loading a stream leaves it unchanged.
        /// </summary>
        private string langFont = "Arial";

        public Language() { }
        public Language(Stream stream, int id)
        {
            Initial(stream, id);
        }

        /// <summary>
        /// Takes every non-null manifest resource of the executing assembly without filtering by
        /// name, and leaves the streams open for the caller.
        /// </summary>
        public static void GetLangResource(out List<Stream> streams)
        {
            streams = new List<Stream>();
            
            // Set resource path
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Get resource data
            foreach (var name in assembly.GetManifestResourceNames())
            {
                // Get resource stream
                Stream stream = assembly.GetManifestResourceStream(name);
                if(stream != null)
                {
                    streams.Add(stream);
                }
            }
        }

        private void Initial(Stream stream, int id)
        {
            // On a null stream, index, langKey and Name keep their defaults and the table stays
            // empty.
            if (stream == null) return;
            index = id;
            byte[] streamBuff = new byte[stream.Length];

            // The whole stream is read in one call into a buffer sized to its full length.
            stream.Read(streamBuff, 0, streamBuff.Length);

            int cursor = 0;

            // Each length prefix is one byte that counts bytes, not characters, so a string is at
            // most 255 bytes; for example, a prefix of 14 decodes 14 bytes into 7 UTF-16
            // characters.
            int nameLen = streamBuff[cursor]; cursor++;
            langKey = System.Text.Encoding.Unicode.GetString(streamBuff, cursor, nameLen);
            cursor += nameLen;

            nameLen = streamBuff[cursor]; cursor++;
            Name = System.Text.Encoding.Unicode.GetString(streamBuff, cursor, nameLen);
            cursor += nameLen;

            // The entry count is little-endian, so the bytes 03 00 00 00 give 3.
            int count = streamBuff[cursor] | streamBuff[cursor + 1] << 8 | streamBuff[cursor + 2] << 16 | streamBuff[cursor + 3] << 24; cursor += 4;
            for (int i = 0; i < count; i++)
            {
                nameLen = streamBuff[cursor]; cursor++;
                string key = System.Text.Encoding.Unicode.GetString(streamBuff, cursor, nameLen);
                cursor += nameLen;

                nameLen = streamBuff[cursor]; cursor++;
                string texts = System.Text.Encoding.Unicode.GetString(streamBuff, cursor, nameLen);
                cursor += nameLen;

                // Add throws if the stream repeats a key.
                langParams.Add(key, texts);
            }
        }

        /// <summary>
        /// LANG_INDEX.None returns "" without a lookup; any other id without an entry throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetString(LANG_INDEX id)
        {
            string res = "";
            if (id == LANG_INDEX.None) return "";
            string key = id.ToString();
            try
            {
                res = langParams[key];
            }
            catch (Exception e)
            {
                throw e;
            }
            return res;
        }

        public void SetFontName(string fontName)
        {
            langFont = fontName;
        }

        public string GetFontName()
        {
            return langFont;
        }

        /// <summary>
        /// Texts are joined in argument order, with " &amp; " inserted only when Name is exactly
        /// "English" and some text has already been added; texts "A" and "B" give "A &amp; B" in
        /// English and "AB" otherwise. An id with no entry throws.
        /// </summary>
        public string MergeString(params LANG_INDEX[] ids)
        {
            string res = "";
            foreach(LANG_INDEX id in ids)
            {
                if(Name == "English" && res != "" )
                {
                    res += " & ";
                }
                res += langParams[id.ToString()];
            }
            return res;
        }
    }

    /// <summary>
    /// Groups a numeric id with its key and display text.
    /// </summary>
    public struct LanguageParam
    {
        public int id;
        public string key;
        public string str;
        public LanguageParam(int _id, string _key, string _str)
        {
            id = _id;
            key = _key;
            str = _str;
        }
    }
}
