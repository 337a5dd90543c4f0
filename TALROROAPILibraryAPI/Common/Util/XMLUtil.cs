using System;
using System.IO;
using System.Xml.Serialization;

namespace TALRORO.Common.Util
{
    /// <summary>Reads and writes one object as an XML file (XmlSerializer).</summary>
    public static class XMLUtil
    {
        /// <summary>The object in the file, or null when it is missing or can't be read.</summary>
        public static object ReadXml(Type type, string path, FileMode mode)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                using (FileStream stream = new FileStream(path, mode, FileAccess.Read))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("ReadXml " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>Writes the object; false when it could not be written.</summary>
        public static bool SaveXml(Type type, object value, string path, FileMode mode)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = new FileStream(path, mode, FileAccess.Write))
                {
                    new XmlSerializer(type).Serialize(stream, value);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("SaveXml " + path + ": " + ex.Message);
                return false;
            }
        }
    }
}
