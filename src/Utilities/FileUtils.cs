using System.IO;

namespace Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Creates the file, or overwrites it when it exists.
        /// </summary>
        public static FileStream CreateFileStream(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Creates the first free name of "a.txt", "a (1).txt", "a (2).txt", ...
        /// </summary>
        public static FileStream CreateNextAvailableFileStream(string path)
        {
            var folder = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (int i = 0; ; i++)
            {
                var candidate = i == 0 ? path : Path.Combine(folder, $"{name} ({i}){extension}");
                try
                {
                    return new FileStream(candidate, FileMode.CreateNew, FileAccess.Write);
                }
                catch (IOException) when (File.Exists(candidate))
                {
                }
            }
        }

        /// <summary>
        /// Creates the empty file under the first free name and returns its path.
        /// </summary>
        public static string CreateNextAvailableFile(string path)
        {
            using (var stream = CreateNextAvailableFileStream(path))
                return stream.Name;
        }
    }
}
