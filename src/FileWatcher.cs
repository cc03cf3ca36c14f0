/*
 * Runs a callback whenever a watched file, or any file in a watched directory, is changed,
 * created, deleted or renamed. WatchFileChanges builds one FileSystemWatcher per call and keeps it
 * in a static list for the life of the process. WatchTranslationChanges uses it with a wildcard
 * filter and logs an error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MyDirtyHoe
{
    internal class FileWatcher
    {
        // Held here so that a garbage collection does not end the watching.
        private static readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        public static void WatchFileChanges(string path, Action onChanged)
        {
            var fileWatcher = new FileSystemWatcher();
            watchers.Add(fileWatcher);

            string directory = Path.GetDirectoryName(path);
            string filename = Path.GetFileName(path);

            fileWatcher.Path = directory;
            fileWatcher.Filter = filename;
            fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

            // All four event kinds call the same argument-less callback, so the caller cannot tell
            // what changed; FileSystemWatcher raises these events on a worker thread.
            fileWatcher.Changed += new FileSystemEventHandler((e, o) => { onChanged?.Invoke(); });
            fileWatcher.Deleted += new FileSystemEventHandler((e, o) => { onChanged?.Invoke(); });
            fileWatcher.Created += new FileSystemEventHandler((e, o) => { onChanged?.Invoke(); });
            fileWatcher.Renamed += new RenamedEventHandler((e, o) => { onChanged?.Invoke(); });

            fileWatcher.EnableRaisingEvents = true;
        }

        public static void WatchTranslationChanges(string path, Action onChanged)
        {
            // The existence check is on MyDirtyHoeMod.TranslationFilePath, not on path.
            if (!Directory.Exists(MyDirtyHoeMod.TranslationFilePath)) return;
            try
            {
                WatchFileChanges(Path.Combine(path, "*.*"), onChanged);
            }
            catch
            {
                Jotunn.Logger.LogError("There was an issue loading Translation files!");
            }
        }
    }
}
