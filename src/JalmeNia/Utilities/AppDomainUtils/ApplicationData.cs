using System;
using System.IO;
using System.Xml.Serialization;

namespace JalmeNia.Utilities.AppDomainUtils
{
    /// <summary>
    /// XML files in the user's application-data folder of the product: &lt;ApplicationData&gt;/&lt;product&gt;/&lt;sub-product&gt;/.
    /// </summary>
    public static class ApplicationData
    {
        public enum FileExistsAction
        {
            None
        }

        public static string GetFileName(string fileName, FileExistsAction fileExistsAction)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigAppDomain.Product, ConfigAppDomain.SubProduct);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        public static void SerializeXml(object data, string fileName)
        {
            using (var writer = new StreamWriter(GetFileName(fileName, FileExistsAction.None)))
            {
                new XmlSerializer(data.GetType()).Serialize(writer, data);
            }
        }

        /// <summary>
        /// Null when the file does not exist; throws when it cannot be read as <paramref name="type"/>.
        /// </summary>
        public static object DeserializeXml(Type type, string fileName)
        {
            string path = GetFileName(fileName, FileExistsAction.None);
            if (!File.Exists(path))
            {
                return null;
            }
            using (var reader = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
