using System;
using System.IO;
using System.Threading.Tasks;

namespace LansaLix
{
    /// <summary>
    /// Save data on a desktop file system. Each operation is done at once on the calling thread
    /// and handed back as a completed task (a failure as a faulted one), so awaiting it continues
    /// straight away and waiting on it never blocks the frame loop.
    /// </summary>
    public class SaveDataFileSystemPC : ISaveDataFileSystem
    {
        /// <summary>
        /// Suffix of the copy WriteAllTextWithBackup keeps of the previous file.
        /// </summary>
        private const string BackupSuffix = ".backup";

        private const string TempSuffix = ".tmp";

        public Task WriteAllText(string path, string textToWrite)
        {
            return Run(() => File.WriteAllText(path, textToWrite));
        }

        /// <summary>
        /// Writes to a temporary file first and then swaps it in, keeping the file it replaces as
        /// path + ".backup"; a write cut short never leaves a half-written save behind.
        /// </summary>
        public Task WriteAllTextWithBackup(string path, string textToWrite)
        {
            return Run(() =>
            {
                string tempPath = path + TempSuffix;
                string backupPath = path + BackupSuffix;
                File.WriteAllText(tempPath, textToWrite);
                if (File.Exists(path))
                {
                    File.Copy(path, backupPath, true);
                }
                File.Move(tempPath, path, true);
            });
        }

        public Task<string> ReadAllText(string path)
        {
            return Run(() => File.ReadAllText(path));
        }

        public Task<bool> FileExists(string path)
        {
            return Run(() => File.Exists(path));
        }

        /// <summary>
        /// Creates the file with no content; a desktop needs no space reserved ahead, so
        /// reserveSize is not used.
        /// </summary>
        public Task FileCreateEmpty(string path, int reserveSize = 0)
        {
            return Run(() =>
            {
                using (File.Create(path))
                {
                }
            });
        }

        /// <summary>
        /// Deleting a file that is not there does nothing.
        /// </summary>
        public Task FileDelete(string path)
        {
            return Run(() =>
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            });
        }

        public Task FileCopy(string fromPath, string toPath, bool overwrite = false)
        {
            return Run(() => File.Copy(fromPath, toPath, overwrite));
        }

        public Task FileMove(string fromPath, string toPath)
        {
            return Run(() => File.Move(fromPath, toPath));
        }

        public Task<bool> DirectoryExists(string path)
        {
            return Run(() => Directory.Exists(path));
        }

        /// <summary>
        /// Creates the directory and any missing parents; an existing one is left as it is.
        /// </summary>
        public Task DirectoryCreate(string path)
        {
            return Run(() => { Directory.CreateDirectory(path); });
        }

        /// <summary>
        /// Deleting a directory that is not there does nothing.
        /// </summary>
        public Task DirectoryDelete(string path, bool recursive)
        {
            return Run(() =>
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive);
                }
            });
        }

        /// <summary>
        /// A desktop puts no limit on how often saves are written.
        /// </summary>
        public int GetDesiredDelayBetweenWrites()
        {
            return 0;
        }

        private static Task Run(Action operation)
        {
            try
            {
                operation();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        private static Task<T> Run<T>(Func<T> operation)
        {
            try
            {
                return Task.FromResult(operation());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }
    }
}
