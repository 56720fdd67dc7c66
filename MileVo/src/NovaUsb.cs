/*
 * Describes one mouse product family: the base class gives it a display name, a picture and five
 * localized button labels, and four subclasses tie that same description to different connection
 * kinds. Each subclass carries a marker interface for its link type and copies its static vendor
 * and product IDs into the inherited VID and PID in both constructors, so changing a static ID
 * affects only instances created afterwards.
 */
using System.Text;
using System.Windows;

namespace MileVo
{
    public class Nova:DeviceBase
    {
        /// <summary>
        /// Sets no Name or Img; only the language constructor fills them in.
        /// </summary>
        public Nova()
        {
        }

        public Nova(Language _lang):base(_lang)
        {
            Name = "NOVA Series";
            Img = "/Images/Products/Mouse_bk_ID1.png";
        }

        /// <summary>
        /// Only appends to buttonLabelParams, with nothing here clearing it first; each label gets
        /// x and y coordinates, a text looked up by LANG_INDEX in the current language, a flag and
        /// an alignment.
        /// </summary>
        public override void InitButtonLabel()
        {
            // The first two labels share y = 18 but use opposite alignments, as do the next pairs
            // of rows at 82 and 95.
            buttonLabelParams.Add(new ButtonLabelParam(
                742, 18, lang.GetString(LANG_INDEX.NOVAXY3), true, HorizontalAlignment.Right));

            buttonLabelParams.Add(new ButtonLabelParam(
                730, 18, lang.GetString(LANG_INDEX.NOVAXY4), true, HorizontalAlignment.Left));

            buttonLabelParams.Add(new ButtonLabelParam(
                730, 82, lang.GetString(LANG_INDEX.NOVAXY5), true, HorizontalAlignment.Left));

            buttonLabelParams.Add(new ButtonLabelParam(
                742, 95, lang.GetString(LANG_INDEX.NOVAXY6), true, HorizontalAlignment.Right));

            buttonLabelParams.Add(new ButtonLabelParam(
                742, 130, lang.GetString(LANG_INDEX.NOVAXY7), true, HorizontalAlignment.Right));
        }
    }

    public class NovaUsb:Nova,IUsb
    {
        public static ushort vid = 0x260D;
        public static ushort pid = 0x1068;

        public NovaUsb()
        {
            VID = vid;
            PID = pid;
        }

        public NovaUsb(Language _lang):base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
    public class NovaTypeC : Nova, ITypeC
    {
        /// <summary>
        /// NovaTypeC and NovaWl share this vendor ID and differ only in product ID.
        /// </summary>
        public static ushort vid = 0x062A;
        public static ushort pid = 0x4C01;

        public NovaTypeC()
        {
            VID = vid;
            PID = pid;
        }

        public NovaTypeC(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
    public class NovaWl : Nova, IWireless
    {
        public static ushort vid = 0x062A;
        public static ushort pid = 0x4101;

        public NovaWl()
        {
            VID = vid;
            PID = pid;
        }

        public NovaWl(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
    public class NovaBt : Nova, IBluetooth
    {
        public static ushort vid = 0x0A5C;
        public static ushort pid = 0x4503;

        public NovaBt()
        {
            VID = vid;
            PID = pid;
        }

        public NovaBt(Language _lang) : base(_lang)
        {
            VID = vid;
            PID = pid;
        }
    }
}
