/*
 * Wraps a file path and reads its last write time and length through ZetaIOHelper, which is called
 * again on every property access.
 */
using System;

// ReSharper disable CheckNamespace
namespace WeldaZo.Helper
// ReSharper restore CheckNamespace
{
    public class ZetaFileInfo
    {
        /// <summary>
        /// Kept as passed in, unchecked; FullName returns it unchanged.
        /// </summary>
        private readonly string _path;

        public ZetaFileInfo(string path)
        {
            _path = path;
        }

        public DateTime LastWriteTime
        {
            get
            {
                return ZetaIOHelper.GetFileLastWriteTime(_path);
            }
        }
        public string FullName
        {
            get { return _path; }
        }
        public long Length {
            get
            {
                return ZetaIOHelper.GetFileLength(_path);
            }
        }
    }
}
