namespace WeldaZo.Helper
{
    /// <summary>
    /// Each call and property read queries the file system again; results are not cached.
    /// </summary>
    public class ZetaDirectoryInfo
    {
        private readonly string _path;

        /// <summary>
        /// The path is stored unchecked, so a missing folder shows up only through Exists.
        /// </summary>
        public ZetaDirectoryInfo(string path)
        {
            _path = path;
        }

        public bool Exists
        {
            get
            {
                var exists = ZetaIOHelper.DirectoryExists(_path);
                return exists;
            }
        }
        public string FullName
        {
            get { return _path; }
        }
        public ZetaFileInfo[] GetFiles()
        {
            var files = ZetaIOHelper.GetFiles(_path);
            return files;
        }

        public ZetaFileInfo[] GetFiles(string pattern)
        {
            var files = ZetaIOHelper.GetFiles(_path, pattern);
            return files;
        }

        public ZetaDirectoryInfo[] GetDirectories()
        {
            return ZetaIOHelper.GetDirectories(_path);
        }
    }
}
