/*
 * Keeps a set of model objects in step with the files of one extension in a directory. A file is
 * parsed into data K by the subclass's OnTryParseFile, turned into a model T by the deserialize
 * delegate, and stored in _mappedData under a key made from its path without extension. Caller
 * updates are queued and written by a background dispatcher timer once an entry is two seconds
 * old, and each write arms the entry to ignore the file events it causes. A file watcher reports
 * outside creation, deletion, rename and change, which reach the caller through the supplied
 * callbacks. The constructor loads no files, so ParseAllFiles has to run before models exist;
 * ChangeTargetDirectory parses on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Pro.Common.Collections;
using Pro.Common.Components;
using Pro.Common.FileSystem;
using Pro.Common.Operations;
using Pro.Common.Time;

namespace Pro.Serialization.DataManagement
{
    /// <summary>
    /// Every callback receives the concrete subclass as sender, obtained through the
    /// self-referencing S constraint with "this as S".
    /// </summary>
    public delegate T SyncedFileDeserializeDelegate<S, K, T>(S sender, string filename, K data);
    public delegate void SyncedFileLoadedDelegate<S, T>(S sender, T model);
    public delegate void SyncedFileDeletedDelegate<S, T>(S sender, string filename, T model);
    public delegate void SyncedFileRenamedDelegate<S, T>(S sender, string oldFilename, string newFilename, T model);
    public delegate void SyncedFileUpdatedDelegate<S, K, T>(S sender, string filename, K data, T model);
    public delegate bool SyncedFileValidateParseDelegate<S, K>(S sender, string filename, K data);
    public delegate string SyncedFilePrefixFileDelegate(string filename);

    public abstract class SyncedFileData<S, K, T> : DisposableBase where S : SyncedFileData<S, K, T> where T : class
    {
        /// <summary>
        /// The write timer ticks every half second, and on each tick the queued entries are checked
        /// against WriteTimerDelay.
        /// </summary>
        private static readonly TimeSlice WriteTimerInterval = TimeSlice.FromSeconds(0.5);
        /// <summary>
        /// A queued write is skipped until its entry is at least this old, unless the write is
        /// forced.
        /// </summary>
        private static readonly TimeSlice WriteTimerDelay = TimeSlice.FromSeconds(2);

        /// <summary>
        /// For this long after StartExpectingChange, change events for an entry are refused.
        /// </summary>
        private static readonly TimeSlice ReadBlackoutDelay = TimeSlice.FromSeconds(2);

        #region Model

        /// <summary>
        /// Pairs the cached parsed data with its model, and filters out file change events caused
        /// by this class's own writes.
        /// </summary>
        private class DataModel
        {
            private Clock _readBlackoutTimer;

            public K Data { get; set; }

            public T Model { get; }

            public bool ExpectingChange { get; private set; }

            /// <summary>
            /// False when the timer was never started or has been cleared by StopExpectingChange.
            /// </summary>
            public bool IsReadBlackedOut => _readBlackoutTimer != null && _readBlackoutTimer.ElapsedTime < ReadBlackoutDelay;

            public DataModel(K data, T model)
            {
                Data = data;
                Model = model;
            }

            public void StartExpectingChange()
            {
                ExpectingChange = true;

                if (_readBlackoutTimer == null) { _readBlackoutTimer = new Clock(false); }

                _readBlackoutTimer.Restart();
            }

            public void StopExpectingChange()
            {
                ExpectingChange = false;

                _readBlackoutTimer = null;
            }

            /// <summary>
            /// The first change after an own write is swallowed by the flag, and later ones are
            /// still refused until the blackout ends. For example, with a write at 0 s, a change at
            /// 0.1 s is refused by the flag, one at 0.3 s is refused by the blackout, and one at
            /// 2.5 s is accepted.
            /// </summary>
            public bool AcceptChange()
            {
                if (ExpectingChange)
                {
                    ExpectingChange = false;

                    return false;
                }

                return !IsReadBlackedOut;
            }
        }

        private class WriteData
        {
            public K Data { get; set; }

            /// <summary>
            /// Created together with the entry and not reset by later WriteFile calls, so the write
            /// delay counts from the first queued change.
            /// </summary>
            public Clock Timer { get; } = new Clock(true);
        }

        #endregion

        private bool _filesLoaded;

        private readonly string _targetExtension;

        private FileWatcher _fileWatcher;

        /// <summary>
        /// Keyed by the relative, extension-less path from GenerateFileKey, which is also the
        /// filename passed to every callback. Every key in _writeQueue must also be here, because
        /// WriteFiles indexes this map directly.
        /// </summary>
        private readonly Dictionary<string, DataModel> _mappedData = new Dictionary<string, DataModel>();

        /// <summary>
        /// Created without an explicit dispatcher, so it ticks on the dispatcher of the thread that
        /// constructs the instance.
        /// </summary>
        private readonly DispatcherTimer _writeTimer = new DispatcherTimer(DispatcherPriority.Background);

        /// <summary>
        /// Holds at most one pending write per key; later data replaces earlier data.
        /// </summary>
        private readonly Dictionary<string, WriteData> _writeQueue = new Dictionary<string, WriteData>();

        /// <summary>
        /// Keys deleted through DeleteSyncedFile, so that the watcher's matching Deleted event is
        /// consumed without raising _fileDeleted.
        /// </summary>
        private readonly List<string> _knownDeletions = new List<string>();

        private readonly SyncedFileDeserializeDelegate<S, K, T> _deserializeFile;

        private readonly SyncedFileLoadedDelegate<S, T> _fileLoaded;

        private readonly SyncedFileDeletedDelegate<S, T> _fileDeleted;

        private readonly SyncedFileRenamedDelegate<S, T> _fileRenamed;

        private readonly SyncedFileUpdatedDelegate<S, K, T> _fileUpdated;

        private readonly SyncedFileValidateParseDelegate<S, K> _validateParse;

        private readonly SyncedFilePrefixFileDelegate _prefixFile;

        public string TargetDirectory { get; private set; }
        /// <summary>
        /// With a prefix, files live in subfolders, so both the watcher and ParseAllFiles search
        /// subdirectories.
        /// </summary>
        private bool UseFilePrefix => _prefixFile != null;

        /// <summary>
        /// Raised only after ParseAllFiles has added every file without an error.
        /// </summary>
        public event Action AllFilesLoaded;

        public SyncedFileData(string targetExtension, string targetDirectory,
                              SyncedFileDeserializeDelegate<S, K, T> deserializeFile,
                              SyncedFileLoadedDelegate<S, T> fileLoaded,
                              SyncedFileDeletedDelegate<S, T> fileDeleted,
                              SyncedFileRenamedDelegate<S, T> fileRenamed,
                              SyncedFileUpdatedDelegate<S, K, T> fileUpdated,
                              SyncedFileValidateParseDelegate<S, K> validateParse = null,
                              SyncedFilePrefixFileDelegate prefixFile = null)
        {
            // The check applies only here, not in ChangeTargetDirectory.
            if (!Directory.Exists(targetDirectory)) { throw new DirectoryNotFoundException("The specified target directory was not found"); }

            _targetExtension = targetExtension;

            _deserializeFile = deserializeFile;
            _fileLoaded = fileLoaded;
            _fileDeleted = fileDeleted;
            _fileRenamed = fileRenamed;
            _fileUpdated = fileUpdated;

            _validateParse = validateParse;

            _prefixFile = prefixFile;

            _writeTimer.Interval = WriteTimerInterval;
            _writeTimer.Tick += OnWriteFiles;

            // parseAllFiles is false here, so no file is loaded until ParseAllFiles is called;
            // _fileWatcher is still null, so no deleted callbacks run.
            OnChangeTargetDirectory(targetDirectory, false);
        }

        /// <summary>
        /// The timer is stopped and the watcher disposed first, so that no tick or file event runs
        /// while the forced flush writes every queued entry.
        /// </summary>
        protected override void OnDispose(bool disposeObjects)
        {
            _writeTimer.Stop();
            _fileWatcher.Dispose();

            WriteFiles(true);
        }

        public void ChangeTargetDirectory(string targetDirectory)
        {
            OnChangeTargetDirectory(targetDirectory, true);
        }

        private void OnChangeTargetDirectory(string targetDirectory, bool parseAllFiles)
        {
            targetDirectory = targetDirectory.NormalizePath(true);

            // Returns early when the normalized directory equals the current one, so nothing is
            // flushed or reported.
            if (TargetDirectory.Equal(targetDirectory)) { return; }

            _writeTimer.Stop();

            // Must run before TargetDirectory changes, because GenerateFullPath builds paths from
            // it and pending data belongs to the old directory.
            WriteFiles(true);

            if (_fileWatcher != null)
            {
                // Events are turned off before the models are reported as deleted and the map is
                // cleared, so the watcher cannot touch the map in between.
                _fileWatcher.EnableRaisingEvents = false;

                // Each model is reported under its old key before the map is emptied.
                _mappedData.ForEach(d=>_fileDeleted(this as S, d.Key, d.Value.Model));

                _mappedData.Clear();
                // Writes that failed belong to the old directory and have no model left.
                _writeQueue.Clear();

                _fileWatcher.Created -= FileCreated;
                _fileWatcher.Deleted -= FileDeleted;
                _fileWatcher.Renamed -= FileRenamed;
                _fileWatcher.Changed -= FileChanged;

                _fileWatcher.Dispose();
            }

            TargetDirectory = targetDirectory;

            // Cleared so that ParseAllFiles runs again for the new directory.
            _filesLoaded = false;

            _fileWatcher = new FileWatcher(targetDirectory, $"*{_targetExtension}", null);
            _fileWatcher.Created += FileCreated;
            _fileWatcher.Deleted += FileDeleted;
            _fileWatcher.Renamed += FileRenamed;
            _fileWatcher.Changed += FileChanged;

            // Parsing runs before events are enabled, so loading the files raises no watcher
            // callbacks.
            if (parseAllFiles) { ParseAllFiles(); }

            _fileWatcher.IncludeSubdirectories = UseFilePrefix;

            _fileWatcher.EnableRaisingEvents = true;

            _writeTimer.Start();
        }

        private string GetFilePrefix(string filename)
        {
            // Yields an empty string with no delegate or a null result, so Path.Combine then keeps
            // the file directly in TargetDirectory.
            return _prefixFile?.Invoke(filename) ?? string.Empty;
        }

        private bool TryParseFile(string filename, string fullPath, out K data)
        {
            // The validator runs only after a successful parse, and a missing validator counts as
            // a pass.
            return OnTryParseFile(filename, fullPath, out data) && (_validateParse?.Invoke(this as S, filename, data) ?? true);
        }

        protected abstract bool OnTryParseFile(string filename, string fullPath, out K data);

        /// <summary>
        /// Only queues the data; the disk write happens later in WriteFiles. Calling this again for
        /// the same key replaces the data and keeps the original timer.
        /// </summary>
        private void WriteFile(string filename, K data)
        {
            if (!_writeQueue.TryGetValue(filename, out var writeData))
            {
                writeData = new WriteData();

                _writeQueue.Add(filename, writeData);
            }

            writeData.Data = data;
        }

        private void OnWriteFiles(object sender, EventArgs e)
        {
            WriteFiles();
        }

        private void WriteFiles(bool forceWrite = false)
        {
            // Iterates over a snapshot because entries are removed from _writeQueue inside the
            // loop.
            foreach (var writeEntry in _writeQueue.ToArray())
            {
                if (!forceWrite && writeEntry.Value.Timer.ElapsedTime < WriteTimerDelay)
                { continue; }

                var filename = writeEntry.Key;
                var fullPath = GenerateFullPath(filename);

                // Armed before writing, so that the Changed event raised by this write is refused
                // in FileChanged.
                _mappedData[filename].StartExpectingChange();

                // Creates a prefix subfolder that may not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

                // A failed write stays queued and is tried again on the next tick.
                if (!OnWriteFile(filename, fullPath, writeEntry.Value.Data)) { continue; }

                _writeQueue.Remove(filename);
            }
        }

        protected abstract bool OnWriteFile(string filename, string fullPath, K data);

        public void CommitAllInWriteQueue()
        {
            WriteFiles(true);
        }

        public void AddSyncedFile(string filename, K data, T model)
        {
            // Throws when the key is already mapped or a file with that path already exists on
            // disk.
            if (_mappedData.ContainsKey(filename) || File.Exists(GenerateFullPath(filename)))
            {
                throw new Exception("File already exists");
            }

            // Mapping the entry first means the Created event from the coming write finds the key
            // and is ignored. Caller-added files raise no _fileLoaded.
            if (!AddFileToMap(filename, new DataModel(data, model))) { return; }

            // The file is written on a later timer tick, not here.
            WriteFile(filename, data);
        }

        public void RenameSyncedFile(T model, string newFilename)
        {
            if (UseFilePrefix) { throw new NotImplementedException(); }

            // Null when the model is not mapped, which the next check turns into a silent return.
            var oldFilename = GetKeyFromMappedData(model);

            if (string.IsNullOrEmpty(oldFilename) || newFilename == oldFilename || !_mappedData.TryGetValue(oldFilename, out var dataModel)) { return; }

            // The entry is removed before the add so that AddFileToMap can take the same DataModel
            // under the new key, and put back when the new key is taken. The rename event for the
            // move then finds no old key and is ignored.
            _mappedData.Remove(oldFilename);

            if (!AddFileToMap(newFilename, dataModel)) { _mappedData.Add(oldFilename, dataModel); return; }

            // A write still queued goes out under the new name; a model added since the last write
            // has no file to move yet.
            if (_writeQueue.TryGetValue(oldFilename, out var writeData)) { _writeQueue.Remove(oldFilename); _writeQueue.Add(newFilename, writeData); }

            var oldFullPath = GenerateFullPath(oldFilename);
            var newFullPath = GenerateFullPath(newFilename);

            // A model that has never been written has no file, so nothing is moved; File.Move
            // throws if the destination file already exists. No _fileRenamed callback runs for
            // renames made by the caller.
            if (File.Exists(oldFullPath)) { File.Move(oldFullPath, newFullPath); }
        }

        /// <summary>
        /// Removes the entry and any pending write, then sends the file to the recycle bin; no
        /// _fileDeleted callback is raised for the caller's own deletion.
        /// </summary>
        public void DeleteSyncedFile(T model)
        {
            var filename = GetKeyFromMappedData(model);

            if (string.IsNullOrEmpty(filename)) { return; }

            _mappedData.Remove(filename);

            _writeQueue.Remove(filename);

            _knownDeletions.Add(filename);

            var fullPath = GenerateFullPath(filename);

            FileHelper.MoveToRecycleBin(fullPath);
        }

        /// <summary>
        /// The directory part of filename is dropped and replaced by the prefix. With
        /// TargetDirectory C:\Data, extension ".xml", filename "sub\item" and prefix "A", the
        /// result is C:\Data\A\item.xml, or C:\Data\item.xml without a prefix. The extension is
        /// appended as given, so it must include its dot.
        /// </summary>
        public string GenerateFullPath(string filename)
        {
            return $@"{Path.Combine(TargetDirectory, GetFilePrefix(filename), Path.GetFileName(filename))}{_targetExtension}";
        }

        public void UpdateSyncedFile(K data, T model)
        {
            var filename = GetKeyFromMappedData(model);

            if (string.IsNullOrEmpty(filename) || !_mappedData.TryGetValue(filename, out var dataModel)) { return; }

            // Updated at once, so TryGetParsedData returns the new data before the file is
            // written.
            dataModel.Data = data;

            WriteFile(filename, data);
        }

        /// <summary>
        /// Returns the cached data without reading the file; false and default data for an unmapped
        /// model.
        /// </summary>
        public bool TryGetParsedData(T model, out K data)
        {
            data = default;

            var filename = GetKeyFromMappedData(model);

            if (string.IsNullOrEmpty(filename) || !_mappedData.TryGetValue(filename, out var dataModel)) { return false; }

            data = dataModel.Data;

            return true;
        }

        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            // Skips events for files that no longer exist by the time the event is handled.
            if (!File.Exists(e.FullPath)) { return; }

            var fileKey = GenerateFileKey(e.FullPath);

            // Keys already mapped, such as files written by AddSyncedFile, are ignored.
            if (!_mappedData.ContainsKey(fileKey))
            {
                // Passing true makes the entry refuse the Changed event that usually follows
                // creation. A failed parse is dropped here, as the result is not checked.
                AddFile(fileKey, e.FullPath, true);
            }
        }

        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            var filename = GenerateFileKey(e.FullPath);

            // Remove both tests and consumes the deletion marker, so a deletion made by the caller
            // is silenced only once. Unknown keys are ignored as well.
            if (_knownDeletions.Remove(filename) || !_mappedData.TryGetValue(filename, out var dataModel))
            { return; }

            _mappedData.Remove(filename);
            _writeQueue.Remove(filename);

            _fileDeleted(this as S, filename, dataModel.Model);
        }

        private void FileRenamed(object sender, RenamedEventArgs e)
        {
            if (!File.Exists(e.FullPath)) { return; }

            var filename = GenerateFileKey(e.FullPath);
            var oldFilename = GenerateFileKey(e.OldFullPath);

            // Unmapped old keys are ignored, which includes the moves made by RenameSyncedFile.
            if (!_mappedData.TryGetValue(oldFilename, out var dataModel)) { return; }

            _mappedData.Remove(oldFilename);

            // If the new key is already taken, the entry stays removed and no callback runs.
            if (!AddFileToMap(filename, dataModel)) { return; }

            _fileRenamed(this as S, oldFilename, filename, dataModel.Model);
        }

        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            if (!File.Exists(e.FullPath)) { return; }

            var filename = GenerateFileKey(e.FullPath);

            // Stops on unknown keys and on changes that AcceptChange refuses as echoes of this
            // class's own writes.
            if (!_mappedData.TryGetValue(filename, out var dataModel) || !dataModel.AcceptChange()) { return; }

            // On a failed parse or validation, the previous data is kept and no callback runs.
            if (TryParseFile(filename, e.FullPath, out K data))
            {
                dataModel.Data = data;

                _fileUpdated(this as S, filename, data, dataModel.Model);
            }
        }

        private string GetKeyFromMappedData(T model)
        {
            // Linear search that returns the first matching key; with no match the default pair
            // gives a null key.
            return _mappedData.FirstOrDefault(d => d.Value.Model.Equal(model)).Key;
        }

        private string GenerateFileKey(string fullPath)
        {
            // Takes the path of fullPath relative to TargetDirectory and removes the extension,
            // since Path.ChangeExtension with null strips it.
            return Path.ChangeExtension(TargetDirectory.GetPathRelativeTo(fullPath), null);
        }

        private FileIOResult AddFile(string fileKey, string fullPath, bool expectingChange = false)
        {
            // A parse or validation failure is reported as InvalidOperation for the path.
            if (!TryParseFile(fileKey, fullPath, out K data)) { return FileIOResult.InvalidOperation(fullPath); }
            // Null data is treated as a file to skip: success, but nothing is mapped or reported.
            if (data == null) { return FileIOResult.Success(); }

            var model = _deserializeFile(this as S, fileKey, data);

            // A null model from the deserialize delegate is reported as InvalidArgument.
            if (model == null) { return FileIOResult.InvalidArgument(fullPath); }

            var dataModel = new DataModel(data, model);

            if (expectingChange) { dataModel.StartExpectingChange(); }

            if (AddFileToMap(fileKey, dataModel))
            {
                _fileLoaded(this as S, model);
            }
            else if (dataModel.ExpectingChange)
            {
                dataModel.StopExpectingChange();
            }

            return FileIOResult.Success();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null key; that is logged and turned into false
        /// so that callers can roll back or skip.
        /// </summary>
        private bool AddFileToMap(string key, DataModel dataModel)
        {
            try
            {
                _mappedData.Add(key, dataModel);
            }
            catch (Exception e)
            {
                Pro.Common.Logging.Log.Error($"Unable to add file \"{key}\" in dictionary");
                Pro.Common.Logging.Log.Error(e);

                return false;
            }

            return true;
        }

        protected void ParseAllFiles()
        {
            // Runs at most once per target directory, and the flag is set before the loop, so a
            // failure does not allow a retry.
            if (_filesLoaded) { return; }

            _filesLoaded = true;

            var fullPath = string.Empty;

            try
            {
                // Without a prefix, only the top folder is searched, matching the watcher's
                // IncludeSubdirectories setting.
                foreach (var path in Directory.GetFiles(TargetDirectory, $"*{_targetExtension}", UseFilePrefix ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    // Hidden files are not loaded.
                    if (new FileInfo(path).Attributes.HasFlag(FileAttributes.Hidden)) { continue; }

                    // Remembered for the error message; it stays empty if the failure comes before
                    // the first file, such as from GetFiles.
                    fullPath = path;

                    var result = AddFile(GenerateFileKey(fullPath), fullPath);

                    // The first failing file stops the whole load, and files added before it stay
                    // mapped. The exception thrown here is itself caught below and wrapped again.
                    if (!result) { throw FileIOException.Create(result); }
                }
            }
            catch (Exception e)
            {
                throw FileIOException.Create(FileIOResult.Exception(fullPath, e));
            }

            AllFilesLoaded?.Invoke();
        }
    }
}
