/*
 * Mirrors one file into a value of type T and back. Reads go through the subclass's OnTryParseFile
 * and an optional validateParse check and are reported through dataUpdated; removal of the file or
 * a change of target is reported through dataCleared. Writes are debounced: UpdateData stores the
 * latest value, and a two-second timer flushes it through OnWriteFile. A write raises file-system
 * events of its own, so each write arms a flag that swallows the next Changed event and starts a
 * three-second blackout that ignores later ones.
 */
using Pro.Common.Components;
using Pro.Common.FileSystem;
using Pro.Common.Logging;
using Pro.Common.Time;
using System;
using System.IO;
using System.Windows.Threading;

namespace Pro.Serialization.DataManagement
{
   public abstract class SyncedData<S, T> : DisposableBase where S : SyncedData<S, T>
   {
      public string TargetDirectory => _targetDirectory;
      public string TargetFilename => _targetFilename;

      private readonly Action<T> _dataUpdated;
      private readonly Action<DataClearSource> _dataCleared;
      private readonly SyncedFileValidateParseDelegate<S, T> _validateParse;
      private string _targetDirectory = String.Empty;
      private string _targetFilename = String.Empty;
      private string _fullPath;
      /// <summary>
      /// Set by each read or write this object causes, so the next Changed event is consumed and
      /// this flag cleared.
      /// </summary>
      private bool _expectingChanges;
      /// <summary>
      /// While true, Changed events are ignored. It is cleared by the blackout timer's tick or by
      /// StopExpectingChanges.
      /// </summary>
      private bool _isReadBlackedOut;
      private FileWatcher _fileWatcher;
      /// <summary>
      /// Tracks whether the target is known to exist. While it is false, a Created event only sets
      /// it.
      /// </summary>
      private bool _fileExists;
      private bool _fileLoaded;
      private DispatcherTimer _readBlackoutTimer = new DispatcherTimer(DispatcherPriority.Background);
      private DispatcherTimer _writeTimer = new DispatcherTimer(DispatcherPriority.Background);
      private static readonly TimeSlice WriteDelay = TimeSlice.FromSeconds(2);
      private static readonly TimeSlice ReadBlackoutDelay = TimeSlice.FromSeconds(3);
      /// <summary>
      /// _hasChanges, not the value of _writeData, decides whether a write happens.
      /// </summary>
      private bool _hasChanges;
      private T _writeData;

      protected abstract bool OnTryParseFile(string filename, string fullPath, out T data);

      protected abstract void OnWriteFile(string filename, string fullPath, T data);

      public SyncedData(string targetDirectory,
                        string targetFilename,
                        Action<T> dataUpdated,
                        Action<DataClearSource> dataCleared,
                        SyncedFileValidateParseDelegate<S, T> validateParse = null)
      {
         _dataUpdated = dataUpdated;
         _dataCleared = dataCleared;
         _validateParse = validateParse;
         // Runs before the timers are set up; the first load is left to the subclass, which calls
         // ParseFile once its own fields are set.
         OnChangeTargetDirectoryFilename(targetDirectory, targetFilename, false);

         _readBlackoutTimer.Interval = ReadBlackoutDelay;
         _readBlackoutTimer.Tick += ReadBlackoutTimer_Tick;

         _writeTimer.Interval = WriteDelay;
         _writeTimer.Tick += WriteTimer_Tick;
      }

      protected override void OnDispose(bool disposeObjects)
      {
         // Disposing the watcher first means the final flush of a pending update raises no
         // callbacks here.
         _fileWatcher.Dispose();
         WriteFile();
      }

      public void ChangeTargetDirectoryFilename(string targetDirectory, string targetFilename)
      {
         OnChangeTargetDirectoryFilename(targetDirectory, targetFilename, true);
      }

      private void OnChangeTargetDirectoryFilename(string targetDirectory, string targetFilename, bool parseFile)
      {
         // String.Equals here is ordinal and case-sensitive, so a change of letter case alone
         // counts as a new target. Both fields start empty, so the first call proceeds unless both
         // arguments are empty.
         if (!_targetDirectory.Equals(targetDirectory) || !_targetFilename.Equals(targetFilename))
         {
            StopExpectingChanges();
            // Flushes any pending update to the old path before the path fields change.
            WriteFile();

            if (_fileWatcher != null)
            {
               _fileWatcher.EnableRaisingEvents = false;
               _dataCleared(DataClearSource.TargetChanging);
               _fileWatcher.Created -= FileCreated;
               _fileWatcher.Deleted -= FileDeleted;
               _fileWatcher.Renamed -= FileRenamed;
               _fileWatcher.Changed -= FileChanged;
               _fileWatcher.Dispose();
            }

            _targetDirectory = targetDirectory;
            _targetFilename = targetFilename;
            _fullPath = Path.Combine(_targetDirectory, _targetFilename);
            // Reset so that ParseFile reads the new target even though an earlier one was loaded.
            _fileLoaded = false;
            _fileWatcher = new FileWatcher(_targetDirectory, _targetFilename);
            _fileWatcher.Created += FileCreated;
            _fileWatcher.Deleted += FileDeleted;
            _fileWatcher.Renamed += FileRenamed;
            _fileWatcher.Changed += FileChanged;
            if (parseFile) ParseFile();
            _fileWatcher.EnableRaisingEvents = true;
         }
      }

      private bool TryParseFile(string filename, string fullPath, out T data)
      {
         if (OnTryParseFile(filename, fullPath, out data))
         {
            // The subclass parse must succeed first, and then validateParse has the final say.
            // With no validateParse, a successful parse stands.
            return _validateParse?.Invoke((S) this, filename, data) ?? true;
         }

         return false;
      }

      public void UpdateData(T data)
      {
         // Restarting the timer debounces the writes. For example, three calls 0.5 s apart give
         // one write, 2 s after the last call, holding the third value.
         _hasChanges = true;
         _writeData = data;
         _writeTimer.Stop();
         _writeTimer.Start();
      }

      private void StartExpectingChanges()
      {
         _expectingChanges = true;
         _isReadBlackedOut = true;
         _readBlackoutTimer.Stop();
         _readBlackoutTimer.Start();
      }

      private void StopExpectingChanges()
      {
         _expectingChanges = false;
         _isReadBlackedOut = false;
         _readBlackoutTimer.Stop();
      }

      private void FileCreated(object sender, FileSystemEventArgs e)
      {
         // When the file was not known to exist, the event only records that it now does, and
         // nothing is read.
         if (!_fileExists)
         {
            _fileExists = true;
            return;
         }

         if (TryParseFile(_targetFilename, _fullPath, out var data))
         {
            // After a successful read, later Changed events are not read again until the blackout
            // ends.
            StartExpectingChanges();
            _dataUpdated(data);
         }
      }

      private void FileDeleted(object sender, FileSystemEventArgs e)
      {
         _fileExists = false;
         StopExpectingChanges();
         _dataCleared(DataClearSource.FileRemoved);
      }

      private void FileRenamed(object sender, RenamedEventArgs e)
      {
         StopExpectingChanges();

         // A rename to another name, compared ignoring case, takes the file away from the target.
         // Otherwise the file was renamed into the target name and is read.
         if (!e.Name.Equals(_targetFilename, StringComparison.OrdinalIgnoreCase))
         {
            _dataCleared(DataClearSource.FileRemoved);
            return;
         }

         if (TryParseFile(_targetFilename, _fullPath, out var data))
         {
            _dataUpdated(data);
         }
      }

      private void FileChanged(object sender, FileSystemEventArgs e)
      {
         // The first Changed event after a read or write this object caused is swallowed. Any
         // further one within the blackout is dropped by the next check.
         if (_expectingChanges)
         {
            _expectingChanges = false;
            return;
         }

         if (_isReadBlackedOut) return;

         if (TryParseFile(_targetFilename, _fullPath, out var data))
         {
            _dataUpdated(data);
         }
      }

      protected void ParseFile()
      {
         // Runs once per target, because OnChangeTargetDirectoryFilename resets _fileLoaded.
         if (_fileLoaded) return;
         _fileExists = File.Exists(_fullPath);
         _fileLoaded = true;

         if (!_fileExists)
         {
            _dataCleared(DataClearSource.FileRemoved);
            return;
         }

         if (TryParseFile(_targetFilename, _fullPath, out var data))
         {
            // A parse can succeed yet yield null, which is logged instead of being passed to
            // dataUpdated.
            if (data == null)
            {
               Log.Error($"The file {_targetFilename} at {_fullPath} could not be parsed.");
            }
            else
            {
               _dataUpdated(data);
            }
         }
      }

      private void ReadBlackoutTimer_Tick(object sender, EventArgs e)
      {
         // The tick ends the blackout and stops its own timer, so the timer fires only once each
         // time it is started.
         _isReadBlackedOut = false;
         _readBlackoutTimer.Stop();
      }

      private void WriteTimer_Tick(object sender, EventArgs e)
      {
         WriteFile();
      }

      private void WriteFile()
      {
         if (_hasChanges)
         {
            // Armed before OnWriteFile so that the write's own Changed event is already covered.
            StartExpectingChanges();
            OnWriteFile(_targetFilename, _fullPath, _writeData);
         }

         // If OnWriteFile throws, these lines are skipped. The value stays pending, and the write
         // timer, still running, tries again on each tick every 2 s.
         _writeData = default(T);
         _hasChanges = false;
         _writeTimer.Stop();
      }
   }
}
