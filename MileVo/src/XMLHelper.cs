using System.IO;
using System.Xml.Serialization;

namespace MileVo
{
    /// <summary>
    /// Reads and writes objects as XML files: the profiles on disk and the exported profile files.
    /// </summary>
    public static class XMLHelper
    {
        public static void SaveObjAsXml<T>(T obj, string path)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }

        public static T DecodeXML<T>(string path)
        {
            using (var reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
