using System;
using System.IO;

namespace Pro.Common.FileSystem
{
    public static class PathExtensions
    {
        /// <summary>
        /// The full form of a path, so that two forms of the same path compare equal; optionally
        /// without a trailing separator.
        /// </summary>
        public static string NormalizePath(this string path, bool trimTrailingSeparator)
        {
            var fullPath = Path.GetFullPath(path);
            return trimTrailingSeparator && fullPath != Path.GetPathRoot(fullPath)
                ? fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                : fullPath;
        }

        /// <summary>
        /// The path of fullPath under this directory, e.g. "C:\d\a\x.dat" under "C:\d" gives
        /// "a\x.dat"; a path outside it is returned whole.
        /// </summary>
        public static string GetPathRelativeTo(this string directory, string fullPath)
        {
            var root = directory.NormalizePath(true).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            fullPath = fullPath.NormalizePath(false);
            return fullPath.StartsWith(root, StringComparison.Ordinal) ? fullPath.Substring(root.Length) : fullPath;
        }
    }
}
