/*
 * Reports a file operation's outcome as a value instead of an exception. The factories build
 * either a success with no path, message or cause, or a failure that carries the path and a
 * message. The implicit bool conversion lets callers test a result directly in a condition.
 */
namespace Pro.Common.FileSystem
{
    /// <summary>
    /// The outcome of a file operation; true as a bool only on success.
    /// </summary>
    public class FileIOResult
    {
        public bool Succeeded { get; }
        public string Path { get; }
        public string Message { get; }
        public System.Exception Cause { get; }

        private FileIOResult(bool succeeded, string path, string message, System.Exception cause)
        {
            Succeeded = succeeded;
            Path = path;
            Message = message;
            Cause = cause;
        }

        public static FileIOResult Success()
        {
            return new FileIOResult(true, null, null, null);
        }

        public static FileIOResult Exception(string path, System.Exception exception)
        {
            // The message is copied from the exception so that FileIOException.Create can show it
            // next to the path.
            return new FileIOResult(false, path, exception.Message, exception);
        }

        public static FileIOResult InvalidOperation(string path)
        {
            return new FileIOResult(false, path, "The operation is not valid for the file", null);
        }

        public static FileIOResult InvalidArgument(string path)
        {
            return new FileIOResult(false, path, "The data is not valid for the file", null);
        }

        public static implicit operator bool(FileIOResult result)
        {
            return result.Succeeded;
        }
    }
}
