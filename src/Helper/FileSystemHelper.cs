/*
 * Measures files and folders on disk for validation rules and formats byte counts for display.
 * GetBytesCountByValidationDomain reads a ValidationMethod's Domain to choose what to measure
 * under a ValidationDirectory's Path. The path-based GetFile scans the top folder, then passes its
 * running pick by ref to the directory-based overload, which walks every subfolder and keeps
 * updating that same variable. GetDirectorySize adds up file lengths down the tree, and
 * GetPrettySizeUnit turns a byte count into text using steps of 1024.
 */
using System;
using System.IO;
using WeldaZo.Engine.Validators;
using Zeta.EnterpriseLibrary.Common;

namespace WeldaZo.Helper
{
    public static class FileSystemHelper
    {
        public enum DesiredFileAge
        {
            Newest,
            Oldest
        }

        #region File search recursive

        public static ZetaFileInfo GetFile(string path, DesiredFileAge fileAge, bool recursive)
        {
            // "*" matches every file, so the pick is made among all files in the tree.
            return GetFile(path, "*", fileAge, recursive);
        }

        public static ZetaFileInfo GetFile(string path, string searchPattern, DesiredFileAge fileAge, bool recursive)
        {
            ZetaDirectoryInfo dir = new ZetaDirectoryInfo(path);

            // Stays null when no file in the tree matches; callers below turn that null into a
            // size of 0.
            ZetaFileInfo currentFile = null;

            // Find all files in the current path.
            foreach (ZetaFileInfo file in dir.GetFiles(searchPattern))
            {
                switch (fileAge)
                {
                    case DesiredFileAge.Newest:
                        // The comparison is strict, so among files with equal LastWriteTime the
                        // first one enumerated is kept.
                        if (currentFile == null || file.LastWriteTime > currentFile.LastWriteTime)
                        {
                            currentFile = file;
                        }
                        break;
                    case DesiredFileAge.Oldest:
                        // Same tie rule as above: a later file with the same time does not replace
                        // the current pick.
                        if (currentFile == null || file.LastWriteTime < currentFile.LastWriteTime)
                        {
                            currentFile = file;
                        }
                        break;
                }
            }

            // Subfolders share currentFile by ref, so the pick is compared across the whole
            // tree rather than per folder.
            if (recursive)
            {
                // Recurs into all subdirectories.
                foreach (ZetaDirectoryInfo subdir in dir.GetDirectories())
                {
                    // The ref argument lets a file in a subfolder replace a pick made in this
                    // folder, and later subfolders compare against it.
                    GetFile(subdir, searchPattern, fileAge, ref currentFile);
                }
            }

            return currentFile;
        }

        /// <summary>
        /// Always descends into every subfolder and updates currentFile in place; the returned
        /// value is that same reference.
        /// </summary>
        public static ZetaFileInfo GetFile(ZetaDirectoryInfo dir, string searchPattern, DesiredFileAge fileAge, ref ZetaFileInfo currentFile)
        {
            // Find all files in the current path.
            foreach (ZetaFileInfo file in dir.GetFiles(searchPattern))
            {
                switch (fileAge)
                {
                    case DesiredFileAge.Newest:
                        if (currentFile == null || file.LastWriteTime > currentFile.LastWriteTime)
                        {
                            currentFile = file;
                        }
                        break;
                    case DesiredFileAge.Oldest:
                        if (currentFile == null || file.LastWriteTime < currentFile.LastWriteTime)
                        {
                            currentFile = file;
                        }
                        break;
                }
            }

            // Recurs into all subdirectories.
            foreach (ZetaDirectoryInfo subdir in dir.GetDirectories())
            {
                // Each level passes the same ref variable down, so the final value is the extreme
                // across the entire subtree.
                GetFile(subdir, searchPattern, fileAge, ref currentFile);
            }

            return currentFile;
        }

        #endregion

        /// <summary>
        /// Byte count measured for one rule: whole folder, newest file, oldest file, a named file
        /// or a pattern match. A domain not listed, or a newest, oldest or pattern file that is
        /// not found, gives 0.
        /// </summary>
        public static long GetBytesCountByValidationDomain(ValidationDirectory validationDirectory, ValidationMethod validationMethod)
        {
            // Only the SingleFile case reads dir; the other cases pass the raw path on to GetFile.
            ZetaDirectoryInfo dir = new ZetaDirectoryInfo(validationDirectory.Path);

            switch (validationMethod.Domain)
            {
                case ValidationMethod.ValidationDomainType.Directory:
                    // Sums every file in the folder and all nested folders, e.g. 100 bytes at the
                    // top plus 50 in a subfolder gives 150.
                    return GetDirectorySize(dir, true);
                case ValidationMethod.ValidationDomainType.NewestFile:
                    ZetaFileInfo newestFile = GetFile(validationDirectory.Path, DesiredFileAge.Newest, true);
                    return newestFile == null ? 0 : newestFile.Length;
                case ValidationMethod.ValidationDomainType.OldestFile:
                    ZetaFileInfo oldestFile = GetFile(validationDirectory.Path, DesiredFileAge.Oldest, true);
                    return oldestFile == null ? 0 : oldestFile.Length;
                case ValidationMethod.ValidationDomainType.SingleFile:
                    // DomainName is joined to the folder path, so the named file is looked up
                    // directly in that folder and not in subfolders.
                    ZetaFileInfo singleFile = new ZetaFileInfo(Path.Combine(dir.FullName, validationMethod.DomainName));
                    return singleFile.Length;
                case ValidationMethod.ValidationDomainType.FileGroup:
                    // DomainName is used as a search pattern here, and the oldest matching file
                    // anywhere in the tree gives the size.
                    ZetaFileInfo groupFile = GetFile(validationDirectory.Path, validationMethod.DomainName, DesiredFileAge.Oldest, true);
                    return groupFile == null ? 0 : groupFile.Length;
            }

            // Reached only for a Domain value outside the five listed cases.
            return 0;
        }

        #region GetDirectorySize(DirectoryInfo dir, bool recursive)

        public static long GetDirectorySize(ZetaDirectoryInfo dir, bool recursive)
        {
            long dirSize = 0;

            // No pattern is passed, so every file counts toward the total.
            foreach (ZetaFileInfo file in dir.GetFiles())
            {
                dirSize += file.Length;
            }

            if (recursive)
            {
                foreach (ZetaDirectoryInfo subDir in dir.GetDirectories())
                {
                    dirSize += GetDirectorySize(subDir, true);
                }
            }

            return dirSize;
        }

        #endregion

        #region GetPrettySizeUnit(long bytesCount)

        public static String GetPrettySizeUnit(long bytesCount)
        {
            // Thresholds are checked from largest to smallest so the biggest fitting unit wins;
            // the decimal cast keeps the fraction, e.g. 1,536 bytes gives 1.5 shown with the
            // current culture's number format as "1.50 Kilo bytes" in en-US.
            if (bytesCount >= 1024*1024*1024)
            {
                return String.Format("{0:N} Giga bytes", (decimal) bytesCount/(1024*1024*1024));
            }
            else if (bytesCount >= 1024*1024)
            {
                return String.Format("{0:N} Mega bytes", (decimal) bytesCount/(1024*1024));
            }
            else if (bytesCount >= 1024)
            {
                return String.Format("{0:N} Kilo bytes", (decimal) bytesCount/1024);
            }
            else
            {
                // Below 1024 the count is printed as a plain integer, e.g. 0 gives "0 Bytes".
                return String.Format("{0} Bytes", bytesCount);
            }
        }

        #endregion
    }
}
