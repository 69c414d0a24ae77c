using System.IO;
using System.Linq;

namespace WelnoRio.Helpers
{
    public static class FileSystemExtensions
    {
        /// <summary>
        /// The total size in bytes of the folder's files, with those of its subfolders when
        /// bRecursive is set.
        /// </summary>
        public static long GetDirectorySize(this DirectoryInfo directory, bool bRecursive)
        {
            if (!directory.Exists)
            {
                return 0;
            }
            var option = bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return directory.EnumerateFiles("*", option).Sum(f => f.Length);
        }
    }
}
