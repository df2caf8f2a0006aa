using System.IO;
using System.Linq;

namespace WeldaZo.Helper
{
    /// <summary>
    /// File system access for ZetaDirectoryInfo and ZetaFileInfo over plain System.IO. The lists
    /// cover the given folder only; callers recurse themselves.
    /// </summary>
    public static class ZetaIOHelper
    {
        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(mapPath(path));
        }

        public static bool FileExists(string path)
        {
            return File.Exists(mapPath(path));
        }

        public static ZetaFileInfo[] GetFiles(string path)
        {
            return GetFiles(path, "*");
        }

        public static ZetaFileInfo[] GetFiles(string path, string pattern)
        {
            return Directory.GetFiles(mapPath(path), pattern).Select(file => new ZetaFileInfo(file)).ToArray();
        }

        public static ZetaDirectoryInfo[] GetDirectories(string path)
        {
            return Directory.GetDirectories(mapPath(path)).Select(directory => new ZetaDirectoryInfo(directory)).ToArray();
        }

        /// <summary>
        /// Local time, like FileInfo.LastWriteTime.
        /// </summary>
        public static System.DateTime GetFileLastWriteTime(string path)
        {
            return File.GetLastWriteTime(mapPath(path));
        }

        public static long GetFileLength(string path)
        {
            return new FileInfo(mapPath(path)).Length;
        }

        /// <summary>
        /// The callers build paths with a backslash; where that is not the separator (Mono on
        /// Linux), it is read as one.
        /// </summary>
        private static string mapPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
