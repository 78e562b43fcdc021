using System;
using System.IO;
using System.Windows.Threading;

namespace Pro.Common.FileSystem
{
    /// <summary>
    /// Watches a directory for files that match a filter, and raises its events on the dispatcher
    /// of the thread that created it, so that handlers run beside that thread's timers.
    /// </summary>
    public class FileWatcher : IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Deleted;
        public event FileSystemEventHandler Changed;
        public event RenamedEventHandler Renamed;

        public bool EnableRaisingEvents
        {
            get => _watcher.EnableRaisingEvents;
            set => _watcher.EnableRaisingEvents = value;
        }

        public bool IncludeSubdirectories
        {
            get => _watcher.IncludeSubdirectories;
            set => _watcher.IncludeSubdirectories = value;
        }

        public FileWatcher(string directory, string filter, NotifyFilters? notifyFilter = null)
        {
            _watcher = new FileSystemWatcher(directory, filter);
            if (notifyFilter != null) _watcher.NotifyFilter = notifyFilter.Value;
            // Handlers are looked up when the event is delivered, so one removed meanwhile is not
            // called.
            _watcher.Created += (s, e) => Raise(() => Created?.Invoke(this, e));
            _watcher.Deleted += (s, e) => Raise(() => Deleted?.Invoke(this, e));
            _watcher.Changed += (s, e) => Raise(() => Changed?.Invoke(this, e));
            _watcher.Renamed += (s, e) => Raise(() => Renamed?.Invoke(this, e));
        }

        private void Raise(Action action)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public void Dispose()
        {
            _watcher.Dispose();
            // Events already posted to the dispatcher then find no handler.
            Created = Deleted = Changed = null;
            Renamed = null;
        }
    }
}
