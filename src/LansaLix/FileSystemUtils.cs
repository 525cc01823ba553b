using System;
using System.IO;
using System.Security.Cryptography;
using LansaLix.Logging;

namespace LansaLix
{
    /// <summary>
    /// Start-up diagnostics about the file system and the game's code.
    /// </summary>
    public static class FileSystemUtils
    {
        /// <summary>
        /// Logs the free space of the drive that holds the directory.
        /// </summary>
        public static void LogFreeSpace(string directory)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(directory));
                var drive = new DriveInfo(root);
                long freeMegabytes = drive.AvailableFreeSpace / (1024 * 1024);
                long totalMegabytes = drive.TotalSize / (1024 * 1024);
                Log.Debug(LogGroups.Engine, $"Free space on {drive.Name} (holding {directory}): {freeMegabytes} MB of {totalMegabytes} MB");
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Engine, $"Could not read the free space for {directory}: {e.Message}");
            }
        }

        /// <summary>
        /// Logs a SHA-256 hash of the assembly holding the game's scripts, to tell builds apart in
        /// logs and reports.
        /// </summary>
        public static void LogAssemblyCsharpHash()
        {
            string path = typeof(FileSystemUtils).Assembly.Location;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    Log.Warning(LogGroups.Engine, "Script assembly file not found; no hash logged");
                    return;
                }

                byte[] hash;
                using (var sha = SHA256.Create())
                using (var stream = File.OpenRead(path))
                {
                    hash = sha.ComputeHash(stream);
                }
                Log.Debug(LogGroups.Engine, $"Script assembly {Path.GetFileName(path)} SHA-256: {BitConverter.ToString(hash).Replace("-", string.Empty)}");
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Engine, $"Could not hash the script assembly {path}: {e.Message}");
            }
        }
    }
}
