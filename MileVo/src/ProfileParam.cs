/*
 * Describes one profile: its position ID, display name and list of button mappings, with routines
 * to fill five default buttons and to copy or compare button lists by position. ID and Name raise
 * PropertyChanged only when their value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MileVo
{
    [Serializable]
    public class ProfileParam : INotifyPropertyChanged
    {
        public static readonly string FILE_EXT = "profile";
        private int id;

        private string name;

        public List<ProfileButtonParam> buttonsParam = new List<ProfileButtonParam>();

        private readonly int DEFAULT_BUTTON_COUNT = 5;

        /// <summary>
        /// ID 0 gives the name Profile1; buttonsParam starts empty.
        /// </summary>
        public ProfileParam()
        {
            ID = 0;
            Name = string.Format("Profile{0}", ID+1);
        }

        /// <summary>
        /// The name is one above the ID: 2 gives Profile3. buttonsParam stays empty until
        /// SetDefaultParam fills it.
        /// </summary>
        public ProfileParam(int _id)
        {
            ID = _id;
            Name = string.Format("Profile{0}", ID + 1);
        }

        public int ID
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        #region public function
        /// <summary>
        /// This profile must have at least as many button entries as the source; the ID and Name
        /// assignments raise PropertyChanged when they change.
        /// </summary>
        public void Copy(ProfileParam _paramSrc)
        {
            this.ID = _paramSrc.ID;
            this.Name = _paramSrc.Name;
            this.CopyBtnsParam(_paramSrc);
        }

        /// <summary>
        /// Clears the list and adds five MouseButton entries with key numbers 1 to 5 and param[0]
        /// set to the left, right, middle, backwardL and forwardL values.
        /// </summary>
        public void SetDefaultParam()
        {
            buttonsParam.Clear();
            for (int id = 0; id < DEFAULT_BUTTON_COUNT; id++)
            {
                var param = new byte[5];
                switch (id)
                {
                    case 0://SetDefaultMouseButton;
                        param[0] = (byte)Global.BUTTON_ID.leftButton;
                        buttonsParam.Add(
                            new ProfileButtonParam(id + 1, (byte)Global.FUNCTION_ID.MouseButton, param));
                        break;
                    case 1:
                        param[0] = (byte)Global.BUTTON_ID.rightButton;
                        buttonsParam.Add(
                            new ProfileButtonParam(id + 1, (byte)Global.FUNCTION_ID.MouseButton, param));
                        break;
                    case 2:
                        param[0] = (byte)Global.BUTTON_ID.middleButton;
                        buttonsParam.Add(
                            new ProfileButtonParam(id + 1, (byte)Global.FUNCTION_ID.MouseButton, param));
                        break;
                    case 3:
                        param[0] = (byte)Global.BUTTON_ID.backwardL;
                        buttonsParam.Add(
                            new ProfileButtonParam(id + 1, (byte)Global.FUNCTION_ID.MouseButton, param));
                        break;
                    case 4:
                        param[0] = (byte)Global.BUTTON_ID.forwardL;
                        buttonsParam.Add(
                            new ProfileButtonParam(id + 1, (byte)Global.FUNCTION_ID.MouseButton, param));
                        break;
                }
            }
        }

        /// <summary>
        /// Copies into the existing entries by position and keeps the entry objects themselves;
        /// this list needs at least as many entries as the source, and entries beyond the source's
        /// count keep their values.
        /// </summary>
        public void CopyBtnsParam(ProfileParam _paramSrc)
        {
            int i = 0;
            foreach (var item in _paramSrc.buttonsParam)
            {
                this.buttonsParam[i].Copy(item);
                i++;
            }
        }

        /// <summary>
        /// Compares position by position over the source's entries only; extra entries here are
        /// ignored, and an empty source gives true.
        /// </summary>
        public bool CompareBtnsParam(ProfileParam _paramSrc)
        {
            bool flagReturn = true;
            int i = 0;
            foreach (var item in _paramSrc.buttonsParam)
            {
                if (!item.Compare(this.buttonsParam[i]))
                {
                    flagReturn = false;
                    break;
                }
                i++;
            }
            return flagReturn;
        }
        #endregion
        #region NotifyPropertyChanged

        /// <summary>
        /// Kept out of serialization, so copies made by Global.Clone start with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name, the default, tells WPF listeners that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

}
