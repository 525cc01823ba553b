using System;
using System.Collections.Generic;
using System.IO;
using LansaLix.Logging;

namespace LansaLix
{
    /// <summary>
    /// A folder of data waiting to be processed (e.g. uploaded), one file per entry, kept across
    /// sessions. Entries are handed out oldest first and in turn, so one that keeps failing does
    /// not hold up the others.
    /// </summary>
    public class FileCache
    {
        private const string EntryExtension = ".cache";

        private readonly string _directory;
        private readonly List<FileCacheEntry> _entries = new List<FileCacheEntry>();
        private int _nextIndex;

        public FileCache(string directory)
        {
            _directory = directory;
            try
            {
                if (Directory.Exists(directory))
                {
                    var paths = new List<string>(Directory.GetFiles(directory, "*" + EntryExtension));
                    // Entry names start with their creation time, so name order is age order.
                    paths.Sort(StringComparer.Ordinal);
                    foreach (var path in paths)
                    {
                        _entries.Add(new FileCacheEntry(path));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"FileCache: could not read {directory}: {e}");
            }
        }

        public int NumFilesInCache => _entries.Count;

        /// <summary>
        /// Stores the data as a new entry.
        /// </summary>
        public void AddDataToCache(byte[] data)
        {
            try
            {
                Directory.CreateDirectory(_directory);
                string name = $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Guid.NewGuid():N}{EntryExtension}";
                string path = Path.Combine(_directory, name);
                File.WriteAllBytes(path, data);
                _entries.Add(new FileCacheEntry(path));
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"FileCache: could not add an entry to {_directory}: {e}");
            }
        }

        /// <summary>
        /// The next entry in turn, or null when the cache is empty or the entry's file has gone
        /// (it is then dropped).
        /// </summary>
        public FileCacheEntry GetNextCacheEntryToProcess()
        {
            if (_entries.Count == 0)
            {
                return null;
            }

            if (_nextIndex >= _entries.Count)
            {
                _nextIndex = 0;
            }

            FileCacheEntry entry = _entries[_nextIndex];
            if (!File.Exists(entry.Path))
            {
                _entries.RemoveAt(_nextIndex);
                return null;
            }

            ++_nextIndex;
            return entry;
        }

        /// <summary>
        /// Deletes the entry's file and forgets it.
        /// </summary>
        public void RemoveFromCache(FileCacheEntry entry)
        {
            int index = _entries.IndexOf(entry);
            if (index < 0)
            {
                return;
            }

            _entries.RemoveAt(index);
            if (index < _nextIndex)
            {
                --_nextIndex;
            }

            try
            {
                if (File.Exists(entry.Path))
                {
                    File.Delete(entry.Path);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"FileCache: could not delete {entry.Path}: {e}");
            }
        }
    }

    /// <summary>
    /// One entry of a FileCache.
    /// </summary>
    public class FileCacheEntry
    {
        internal FileCacheEntry(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        /// <summary>
        /// The entry's data, or an empty array when its file cannot be read.
        /// </summary>
        public byte[] GetContents()
        {
            try
            {
                return File.ReadAllBytes(Path);
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"FileCacheEntry: could not read {Path}: {e}");
                return new byte[0];
            }
        }
    }
}
