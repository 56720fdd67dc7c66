/*
 * Carries a list position, a one-byte profile number and a name, and raises a change notification
 * through NotificationBase's NotifyPropertyChanged on every set, even when the value is the same.
 */
using System;

namespace MileVo
{
    [Serializable]
    public class ProfileInfomation : NotificationBase
    {
        private byte profileId;
        private string name;
        private int id;

        /// <summary>
        /// Assigns through the properties, so three notifications fire during construction.
        /// </summary>
        public ProfileInfomation(int _id, byte _profileid, string _name)
        {
            ID = _id;
            ProfileId = _profileid;
            Name = _name;
        }

        public byte ProfileId
        {
            get { return profileId; }
            set 
            { 
                profileId = value;
                NotifyPropertyChanged("ProfileId");                
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public int ID
        {
            get { return id; }
            set
            {
                id = value;
                NotifyPropertyChanged("ID");
            }
        }

    }
}
