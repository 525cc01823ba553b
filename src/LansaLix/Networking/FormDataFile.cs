/*
 * Loads a file from disk into a FormDataFile that NetworkCaller can attach as one multipart
 * section. Each getter first checks that the path is non-null and that the file exists. If so, it
 * fills in the file name, the full contents read by GetFileBytes, and the MultipartFormDataKey
 * that later picks the part name and content type. Otherwise it returns null. The log getter takes
 * its path from Log.LogPath, and the other two take a path from the caller.
 */
using System.IO;
using LansaLix.Logging;

namespace LansaLix.Networking
{
    public class FormData
    {
        private byte[] GetFileBytes(string filepath)
        {

            // FileShare.ReadWrite lets the read go ahead even when another handle has the file
            // open for writing. If the file disappears between the Exists check and this line,
            // FileMode.Open makes the constructor throw.
            using var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var binaryReader = new BinaryReader(stream);
            using var memoryStream = new MemoryStream();
            // CopyTo starts at the stream's current position, which is the start of a freshly
            // opened file, so the array holds the whole file.
            binaryReader.BaseStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
        public FormDataFile GetLogFile()
        {
            FormDataFile formDataFile = null;

            if(Log.LogPath != null && File.Exists(Log.LogPath))
            {
                var logFile = new FileInfo(Log.LogPath);

                if(logFile != null)
                {
                    formDataFile = new FormDataFile
                    {
                        FileName = Path.GetFileName(logFile.FullName),
                        Bytes = GetFileBytes(logFile.FullName),
                        Key = MultipartFormDataKey.LogFile
                    };
                }
            }

            return formDataFile;
        }

        public FormDataFile GetScreenshotFile(string screenshotFilePath)
        {
            FormDataFile formDataFile = null;

            if (screenshotFilePath != null && File.Exists(screenshotFilePath))
            {
                var screenshotFile = new FileInfo(screenshotFilePath);

                if (screenshotFile != null)
                {
                    formDataFile = new FormDataFile 
                    { 
                        FileName = Path.GetFileName(screenshotFile.FullName),
                        Bytes = GetFileBytes(screenshotFile.FullName),
                        Key = MultipartFormDataKey.Screenshot
                    };
                }
            }
            
            return formDataFile;
        }

        public FormDataFile GetSaveFile(string filePath)
        {
            FormDataFile formDataFile = null;

            if (filePath != null && File.Exists(filePath))
            {
                var saveFile = new FileInfo(filePath);

                if (saveFile != null)
                {
                    formDataFile = new FormDataFile 
                    { 
                        FileName = Path.GetFileName(saveFile.FullName),
                        Bytes = GetFileBytes(saveFile.FullName),
                        Key = MultipartFormDataKey.SaveFile
                    };
                }
            }
            
            return formDataFile;
        }
    }

    /// <summary>
    /// Holds one attachment. NetworkCaller.CreateWebRequest leaves out any instance whose Bytes is
    /// null.
    /// </summary>
    public class FormDataFile
    {
        public string FileName { get; set; }
        public byte[] Bytes { get; set; }
        /// <summary>
        /// Selects both the form field name and the content type through
        /// MultipartFormDataKeyExtensions; for example, LogFile becomes field "logFile" sent as
        /// text/plain.
        /// </summary>
        public MultipartFormDataKey Key { get; set; }
    }
}
