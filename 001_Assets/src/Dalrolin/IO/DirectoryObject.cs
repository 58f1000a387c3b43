namespace Dalrolin.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A folder being browsed: lists its files and raises <see cref="OnDirectoryUpdate"/> when
    /// files in it are created, changed, renamed or deleted. The event comes from a watcher
    /// thread, so handlers should only note that a refresh is due.
    /// </summary>
    public sealed class DirectoryObject : IDisposable
    {
        private readonly FileSystemWatcher watcher;

        public event Action OnDirectoryUpdate = delegate { };

        public DirectoryObject(string path, bool createIfMissing)
        {
            WorkingDirectory = Path.GetFullPath(path);
            if (createIfMissing)
            {
                Directory.CreateDirectory(WorkingDirectory);
            }

            if (Directory.Exists(WorkingDirectory))
            {
                watcher = new FileSystemWatcher(WorkingDirectory);
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
                watcher.Created += OnChanged;
                watcher.Changed += OnChanged;
                watcher.Deleted += OnChanged;
                watcher.Renamed += OnChanged;
                watcher.EnableRaisingEvents = true;
            }
        }

        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// Adds the folder's files matching the pattern (e.g. "*.png") to
        /// <paramref name="results"/>; nothing when the folder does not exist.
        /// </summary>
        public void GetFiles(string searchPattern, List<FileInfo> results)
        {
            DirectoryInfo directory = new DirectoryInfo(WorkingDirectory);
            if (directory.Exists)
            {
                results.AddRange(directory.GetFiles(searchPattern));
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            OnDirectoryUpdate();
        }

        public void Dispose()
        {
            if (watcher != null)
            {
                watcher.Dispose();
            }
        }
    }
}
