using System.Threading.Tasks;

namespace LansaLix
{
    /// <summary>
    /// Platform implementation of native save data read/write and file system handling. On non-mobile platforms this usually writes/reads from a local directory,
    /// but on mobile platforms this sends info to the platform API so the platform correctly knows when the save data was last modified and how to upload it to the cloud much more robustly than in any other way.
    /// </summary>
    public interface ISaveDataFileSystem
    {
        /// <summary>
        /// Asynchronous routine to save a text-based string to a buffer, and if the platform's rules allow for it, will write that file to disk.
        /// </summary>
        Task WriteAllText(string path, string textToWrite);

        Task WriteAllTextWithBackup(string path, string textToWrite);

        /// <summary>
        /// Every member returns a task; await each before relying on file state, e.g. FileExists
        /// after FileDelete.
        /// </summary>
        Task<string> ReadAllText(string path);

        Task<bool> FileExists(string path);

        /// <summary>
        /// reserveSize is 0 when omitted, so no space is reserved.
        /// </summary>
        Task FileCreateEmpty(string path, int reserveSize = 0);

        Task FileDelete(string path);

        /// <summary>
        /// overwrite is false when omitted.
        /// </summary>
        Task FileCopy(string fromPath, string toPath, bool overwrite = false);

        Task FileMove(string fromPath, string toPath);

        Task<bool> DirectoryExists(string path);

        Task DirectoryCreate(string path);

        Task DirectoryDelete(string path, bool recursive);

        int GetDesiredDelayBetweenWrites();
    }
}
