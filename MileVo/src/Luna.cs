namespace MileVo
{
    /// <summary>
    /// Shared base for every LUNA connection variant: the series name and picture. The button
    /// labels are DeviceBase's defaults, and the subclasses only add hardware IDs.
    /// </summary>
    public class Luna : DeviceBase
    {
        public Luna()
        {
        }

        public Luna(Language _lang) : base(_lang)
        {
            Name = "LUNA Series";
            Img = "/Images/Products/Mouse_bk_ID2.png";
        }
    }

    /// <summary>
    /// Same IDs as the other series' wireless receivers, so CheckProduct asks which series it is.
    /// </summary>
    public class LunaWl : Luna, IWireless
    {
        public static ushort vid = 0x062A;
        public static ushort pid = 0x4102;

        public LunaWl()
        {
            VID = vid;
            PID = pid;
        }

        public LunaWl(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }

    /// <summary>
    /// Shares NovaBt's IDs, so a Bluetooth mouse alone does not tell its series.
    /// </summary>
    public class LunaBt : Luna, IBluetooth
    {
        public static ushort vid = 0x0A5C;
        public static ushort pid = 0x4503;

        public LunaBt()
        {
            VID = vid;
            PID = pid;
        }

        public LunaBt(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
}
