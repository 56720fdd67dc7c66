using System.Windows;

namespace MileVo
{
    /// <summary>
    /// One button label on the product picture. Content and IsEnabled change while the label is
    /// bound to its button checkbox, so both notify.
    /// </summary>
    public class ButtonLabelParam : NotificationBase
    {
        private string content;
        private bool isEnabled;

        public ButtonLabelParam(int left, int top, string content, bool isEnabled, HorizontalAlignment textAlign)
        {
            Left = left;
            Top = top;
            Content = content;
            IsEnabled = isEnabled;
            TextAlign = textAlign;
        }

        /// <summary>
        /// Distance from the canvas's left edge, or from its right edge when TextAlign is Right.
        /// </summary>
        public int Left { get; set; }

        public int Top { get; set; }

        public HorizontalAlignment TextAlign { get; set; }

        public string Content
        {
            get { return content; }
            set
            {
                content = value;
                NotifyPropertyChanged("Content");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }
    }
}
