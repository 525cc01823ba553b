/*
 * Maps the MimeType enum to header strings, and maps each MultipartFormDataKey to a form field
 * name and a content type. CreateWebRequest uses these for every multipart section it builds.
 */
using System.Collections.Generic;
namespace LansaLix.Networking
{
    public static class MimeTypeExtensions
    {
        private static readonly Dictionary<MimeType, string> _MIME_TYPES = new Dictionary<MimeType, string>
        {
            { MimeType.ApplicationJson, "application/json" },
            { MimeType.TextPlain, "text/plain" },
            { MimeType.FormData, "multipart/form-data" },
            { MimeType.ImagePng, "image/png" }
        };

        public static string Evaluate(this MimeType m)
        {
            // Uses the dictionary indexer, so a MimeType with no entry here throws
            // KeyNotFoundException instead of returning null.
            return _MIME_TYPES[m];
        }
    }

    public static class MultipartFormDataKeyExtensions
    {
        private static readonly Dictionary<MultipartFormDataKey, MimeType> _KEYS_TO_MIME_TYPES = new Dictionary<MultipartFormDataKey, MimeType>
        {
            { MultipartFormDataKey.Content, MimeType.ApplicationJson },
            { MultipartFormDataKey.LogFile, MimeType.TextPlain },
            { MultipartFormDataKey.Screenshot, MimeType.ImagePng },
            { MultipartFormDataKey.SaveFile, MimeType.TextPlain }
        };

        private static readonly Dictionary<MultipartFormDataKey, string> _KEYS_TO_NAMES = new Dictionary<MultipartFormDataKey, string>
        {
            { MultipartFormDataKey.Content, "content" },
            { MultipartFormDataKey.LogFile, "logFile" },
            { MultipartFormDataKey.Screenshot, "screenshot" },
            { MultipartFormDataKey.SaveFile, "saveFile" }
        };

        public static string GetName(this MultipartFormDataKey k) 
        {
            return _KEYS_TO_NAMES[k];
        }

        /// <summary>
        /// Resolves in two steps, from key to MimeType and then from MimeType to string; for
        /// example, Screenshot goes to ImagePng and then to "image/png". LogFile and SaveFile both
        /// resolve to text/plain.
        /// </summary>
        public static string GetContentType(this MultipartFormDataKey k) 
        {
            return _KEYS_TO_MIME_TYPES[k].Evaluate();
        }
    }
}
