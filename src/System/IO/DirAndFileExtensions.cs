/*
 * Small extension helpers for building and resolving paths from DirectoryInfo and FileInfo. A
 * child path is formed by joining the parent's absolute path and the child name with the platform
 * separator, so the child name may itself contain further separators.
 */
using System.IO;
using com.zenterio;

namespace System.IO
{
    public static class DirAndFileExtensions
    {
        public static DirectoryInfo getChildDir(this DirectoryInfo self, string childFolder)
        {
            return new DirectoryInfo(self.fullPath() + Path.DirectorySeparatorChar + childFolder);
        }

        public static FileInfo getChild(this DirectoryInfo self, string childName)
        {
            return new FileInfo(self.fullPath() + Path.DirectorySeparatorChar + childName);
        }

        public static string fullPath(this DirectoryInfo self)
        {
            // Concatenating with "" uses ToString, which gives the path as it was originally
            // given; GetFullPath then resolves a relative path against the current working
            // directory.
            return Path.GetFullPath(self + "");
        }

        public static string fullPath(this FileInfo self)
        {
            return Path.GetFullPath(self + "");
        }

        public static DirectoryInfo parent(this FileInfo self)
        {
            return self.Directory;
        }

        public static FileInfo setExtension(this FileInfo self, string newExtension)
        {
            // The new extension may be given with or without a leading dot; for example, "a/b.txt"
            // with "csv" becomes the absolute form of "a/b.csv".
            return new FileInfo(Path.ChangeExtension(self.fullPath(), newExtension));
        }
    }
}
