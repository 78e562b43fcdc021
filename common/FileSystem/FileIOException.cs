/*
 * Wraps a failed FileIOResult as an IOException that keeps its path and cause.
 */
using System.IO;

namespace Pro.Common.FileSystem
{
    /// <summary>
    /// Carries a failed result's path and cause.
    /// </summary>
    public class FileIOException : IOException
    {
        public string Path { get; }

        private FileIOException(string message, string path, System.Exception cause) : base(message, cause)
        {
            Path = path;
        }

        public static FileIOException Create(FileIOResult result)
        {
            // The path is appended in brackets. For example, InvalidOperation("a.xml") gives "The
            // operation is not valid for the file [a.xml]".
            return new FileIOException($"{result.Message} [{result.Path}]", result.Path, result.Cause);
        }
    }
}
