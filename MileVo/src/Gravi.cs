namespace MileVo
{
    /// <summary>
    /// Shared base for every GRAVI connection variant: the series name and picture. The button
    /// labels are DeviceBase's defaults, and the subclasses only add hardware IDs.
    /// </summary>
    public class Gravi : DeviceBase
    {
        public Gravi()
        {
        }

        public Gravi(Language _lang) : base(_lang)
        {
            Name = "GRAVI Series";
            Img = "/Images/Products/Mouse_bk_ID3.png";
        }
    }

    /// <summary>
    /// Same IDs as the other series' wireless receivers, so CheckProduct asks which series it is.
    /// </summary>
    public class GraviWl : Gravi, IWireless
    {
        public static ushort vid = 0x062A;
        public static ushort pid = 0x4102;

        public GraviWl()
        {
            VID = vid;
            PID = pid;
        }

        public GraviWl(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }

    /// <summary>
    /// Shares NovaBt's IDs, so a Bluetooth mouse alone does not tell its series.
    /// </summary>
    public class GraviBt : Gravi, IBluetooth
    {
        public static ushort vid = 0x0A5C;
        public static ushort pid = 0x4503;

        public GraviBt()
        {
            VID = vid;
            PID = pid;
        }

        public GraviBt(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
}
