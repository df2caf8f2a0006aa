/*
 * Wraps a directory path and answers existence, file and subdirectory queries by passing that path
 * to ZetaIOHelper on each call; the class itself holds only the path.
 */
namespace WeldaZo.Helper
{
    public class ZetaDirectoryInfo
    {
        /// <summary>
        /// Stored exactly as given, without checking or normalizing, and returned unchanged by
        /// FullName.
        /// </summary>
        private readonly string _path;

        public ZetaDirectoryInfo(string path)
        {
            _path = path;
        }

        public bool Exists
        {
            get
            {
                return ZetaIOHelper.DirectoryExists(_path);
            }
        }
        public string FullName
        {
            get { return _path; }
        }
        public ZetaFileInfo[] GetFiles()
        {
            return ZetaIOHelper.GetFiles(_path);
        }

        public ZetaFileInfo[] GetFiles(string pattern)
        {
            return ZetaIOHelper.GetFiles(_path, pattern);
        }

        public ZetaDirectoryInfo[] GetDirectories()
        {
            return ZetaIOHelper.GetDirectories(_path);
        }
    }
}
