using System;
using System.ComponentModel;

namespace MileVo
{
    /// <summary>
    /// Base of the classes that the windows bind to. Subscribers are not serialized, so copies and
    /// saved data carry none.
    /// </summary>
    [Serializable]
    public class NotificationBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
