using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    public static class SafeXmlSerializer
    {
        /// <summary>
        /// Writes to a temporary file first, so a failed write leaves the old file whole.
        /// </summary>
        public static void Serialize<T>(T obj, string path)
        {
            var temporaryPath = path + ".tmp";
            using (var stream = File.Create(temporaryPath))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            // Replacing by rename, so a reader sees the old file or the new one, never a part.
            if (File.Exists(path))
                File.Replace(temporaryPath, path, null);
            else
                File.Move(temporaryPath, path);
        }

        public static T Deserialize<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
