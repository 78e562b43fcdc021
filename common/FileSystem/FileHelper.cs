using Microsoft.VisualBasic.FileIO;
using Pro.Common.Time;
using System;
using System.IO;
using System.Threading;
using VisualBasicFileSystem = Microsoft.VisualBasic.FileIO.FileSystem;

namespace Pro.Common.FileSystem
{
    public static class FileHelper
    {
        private static readonly TimeSlice DefaultTimeout = TimeSlice.FromSeconds(5);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Waits until the file can be opened with the given access, so that a file still being
        /// written elsewhere is not read half-finished; gives up after the timeout. A missing file
        /// fails at once when it must exist and succeeds at once otherwise. An exclusive wait also
        /// waits for other readers.
        /// </summary>
        public static FileIOResult WaitForFileAccess(string path, bool mustExist, TimeSlice? timeout = null, FileAccess access = FileAccess.Read, bool exclusive = false)
        {
            var clock = new Clock(true);
            while (true)
            {
                if (!File.Exists(path))
                {
                    return mustExist ? FileIOResult.Exception(path, new FileNotFoundException("The file does not exist", path)) : FileIOResult.Success();
                }

                try
                {
                    using (new FileStream(path, FileMode.Open, access, exclusive ? FileShare.None : FileShare.Read))
                    {
                        return FileIOResult.Success();
                    }
                }
                catch (IOException e)
                {
                    if (clock.ElapsedTime >= (timeout ?? DefaultTimeout)) return FileIOResult.Exception(path, e);
                }
                catch (Exception e)
                {
                    return FileIOResult.Exception(path, e);
                }

                Thread.Sleep(RetryDelay);
            }
        }

        /// <summary>
        /// Sends a file, or a folder, to the recycle bin where the host has one; elsewhere it is
        /// deleted.
        /// </summary>
        public static void MoveToRecycleBin(string path)
        {
            if (Directory.Exists(path))
            {
                VisualBasicFileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            else
            {
                VisualBasicFileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
        }
    }
}
