namespace MileVo
{
    /// <summary>
    /// The pictures of a window button: normal, and under the mouse.
    /// </summary>
    public class SystemButtonImage
    {
        public string ImgNormal { get; set; }
        public string ImgHover { get; set; }
    }

    /// <summary>
    /// One product series in the settings dialog.
    /// </summary>
    public class ProductParam
    {
        public ProductParam(string imgNormal, string imgChecked, string name)
        {
            ImgNormal = imgNormal;
            ImgChecked = imgChecked;
            Name = name;
        }

        public string ImgNormal { get; set; }
        public string ImgChecked { get; set; }
        public string Name { get; set; }
    }

    public enum EXTEND_FUNCTION
    {
        program,
        website
    }

    /// <summary>
    /// What the start-program editor starts. radioProgram and radioWebPage bind their IsChecked
    /// to IsProgram and IsWebsite.
    /// </summary>
    public class ExtendFunction : NotificationBase
    {
        private EXTEND_FUNCTION mode = EXTEND_FUNCTION.program;

        public EXTEND_FUNCTION Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                NotifyPropertyChanged("IsProgram");
                NotifyPropertyChanged("IsWebsite");
            }
        }

        public bool IsProgram
        {
            get { return mode == EXTEND_FUNCTION.program; }
            set { if (value) Mode = EXTEND_FUNCTION.program; }
        }

        public bool IsWebsite
        {
            get { return mode == EXTEND_FUNCTION.website; }
            set { if (value) Mode = EXTEND_FUNCTION.website; }
        }
    }

    public enum ProfileOperation
    {
        Add,
        Delete,
        Rename,
        Copy,
        Import,
        Export
    }

    /// <summary>
    /// One entry of the profile menu: the operation, its text, the profile it acts on and
    /// whether it can be chosen.
    /// </summary>
    public class ContextMenuParam
    {
        public int id;
        public string text;
        public int context;
        public bool isEnabled;

        public ContextMenuParam(int _id, string _text, int _context, bool _isEnabled)
        {
            id = _id;
            text = _text;
            context = _context;
            isEnabled = _isEnabled;
        }
    }

    /// <summary>
    /// The Tag of a profile menu button: the operation and the profile index.
    /// </summary>
    public class MutiParam
    {
        public int id;
        public int context;

        public MutiParam(int _id, int _context)
        {
            id = _id;
            context = _context;
        }
    }
}
