using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace MileVo
{
    /// <summary>
    /// Shared base of every product: its IDs, picture and button labels, and the profiles it keeps
    /// on disk in its own folder under Data, one file per profile named by the profile's ID.
    /// </summary>
    public class DeviceBase
    {
        public string Name { get; set; }

        /// <summary>
        /// Pack path of the product picture shown in the main window.
        /// </summary>
        public string Img { get; set; }

        public uint VID { get; set; }

        public uint PID { get; set; }

        public Language lang;

        public List<ButtonLabelParam> buttonLabelParams = new List<ButtonLabelParam>();

        /// <summary>
        /// How many buttons InitMouseButton lays out.
        /// </summary>
        public int buttonCount = 5;

        private string dataPath;

        /// <summary>
        /// Used by Global.GetAllSupportProduct to read the IDs; it leaves the labels empty.
        /// </summary>
        public DeviceBase()
        {
        }

        public DeviceBase(Language _lang)
        {
            lang = _lang;
            InitButtonLabel();
        }

        public uint GetVidPid()
        {
            return (VID << 16) | PID;
        }

        /// <summary>
        /// One label per button, for a series that has no layout of its own.
        /// </summary>
        public virtual void InitButtonLabel()
        {
            LANG_INDEX[] labels = { LANG_INDEX.Mouse_Left, LANG_INDEX.Mouse_Right, LANG_INDEX.Mouse_Middle, LANG_INDEX.Backward, LANG_INDEX.Forward };
            for (int i = 0; i < labels.Length; i++)
            {
                buttonLabelParams.Add(new ButtonLabelParam(
                    730, 18 + i * 32, lang.GetString(labels[i]), true, HorizontalAlignment.Left));
            }
        }

        public void CreateDataDirectory(string dataDirectory)
        {
            dataPath = string.Format("{0}\\{1}", dataDirectory, Name);
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
        }

        private string GetProfilePath(int id)
        {
            return string.Format("{0}\\{1}.{2}", dataPath, id, ProfileParam.FILE_EXT);
        }

        /// <summary>
        /// Reads every saved profile of the product in ID order. A new product has none.
        /// </summary>
        public void GetHardDiskProfile(out ObservableCollection<ProfileParam> profiles)
        {
            var files = new SortedDictionary<int, string>();
            foreach (string file in Directory.GetFiles(dataPath, "*." + ProfileParam.FILE_EXT))
            {
                int id;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                {
                    files[id] = file;
                }
            }
            profiles = new ObservableCollection<ProfileParam>();
            foreach (string file in files.Values)
            {
                profiles.Add(XMLHelper.DecodeXML<ProfileParam>(file));
            }
        }

        public void BackupHarddiskProfile(int id, ProfileParam profile)
        {
            XMLHelper.SaveObjAsXml<ProfileParam>(profile, GetProfilePath(id));
        }

        public void DeleteHarddiskProfile(int id)
        {
            File.Delete(GetProfilePath(id));
        }

        /// <summary>
        /// The chosen profile is kept in config.ini, in the product's own section.
        /// </summary>
        public int GetSelectedProfileId()
        {
            int id;
            int.TryParse(Global.ini.GetValue(Name, "SelectedProfile", "0"), out id);
            return id;
        }

        public void ProfileSelectedChanged(int index)
        {
            Global.ini.SetValue(Name, "SelectedProfile", index.ToString());
        }
    }

    public interface IUsb
    {
    }

    public interface ITypeC
    {
    }

    public interface IWireless
    {
    }

    public interface IBluetooth
    {
    }
}
