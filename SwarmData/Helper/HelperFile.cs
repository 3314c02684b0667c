using System;
using System.IO;
using System.Xml.Serialization;

namespace SwarmData.Helper
{
    /// <summary>
    /// Reads the game's data files.
    /// </summary>
    public static class HelperFile
    {
        /// <summary>
        /// Deserialises the XML file <paramref name="fileName"/> (a path under the game's Content
        /// folder, e.g. "Data/Stage/Demo.level") as an object of <paramref name="type"/>.
        /// </summary>
        public static object LoadData(string fileName, Type type)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Content", fileName);
            XmlSerializer serializer = new XmlSerializer(type);
            using (FileStream stream = File.OpenRead(path))
            {
                return serializer.Deserialize(stream);
            }
        }
    }
}
