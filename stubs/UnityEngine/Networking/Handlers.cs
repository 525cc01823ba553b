// Stand-in for the Unity engine (UnityEngine.Networking): the upload and download handlers of UnityWebRequest
// (UploadHandler/UploadHandlerRaw hold the body and its content type; DownloadHandler/DownloadHandlerBuffer keep
// the received bytes and their text; DownloadHandlerTexture decodes a PNG body into a Texture2D, else gives a blank
// one), the multipart form sections, and UnityWebRequestTexture.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        private byte[] m_Data;

        protected UploadHandler(byte[] data)
        {
            m_Data = data;
            contentType = "application/octet-stream";
        }

        public byte[] data { get { return m_Data; } }

        public string contentType { get; set; }

        public virtual void Dispose()
        {
            m_Data = null;
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data == null ? null : (byte[])data.Clone())
        {
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] m_Data;
        private Encoding m_Encoding = Encoding.UTF8;
        private volatile bool m_Done;

        public bool isDone { get { return m_Done; } }

        public byte[] data { get { return m_Data; } }

        public string text
        {
            get
            {
                // An absent body gives null here, while Unity's DownloadHandler.text gives an
                // empty string when there is no data.
                if (m_Data == null) return null;
                return m_Encoding.GetString(m_Data);
            }
        }

        internal virtual void ReceiveContent(byte[] content, Encoding encoding)
        {
            m_Data = content;
            m_Encoding = encoding ?? Encoding.UTF8;
        }

        internal void MarkDone() { m_Done = true; }

        public virtual void Dispose()
        {
            m_Data = null;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D m_Texture;

        public DownloadHandlerTexture() { }

        /// <summary>The downloaded image (read on first use, on the main thread); a blank 2x2 texture if it cannot be decoded.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                Texture2D t = new Texture2D(2, 2);
                byte[] bytes = data;
                if (bytes != null && bytes.Length > 0) t.LoadImage(bytes);
                m_Texture = t;
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null) throw new InvalidOperationException("The download handler of the request is not a DownloadHandlerTexture.");
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string m_Name;
        private readonly byte[] m_Data;
        private readonly string m_ContentType;

        public MultipartFormDataSection(string name, string data)
            : this(name, Encoding.UTF8.GetBytes(data ?? ""), "text/plain; encoding=utf-8")
        {
        }

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form data section without body data");
            m_Name = name;
            m_Data = data;
            m_ContentType = contentType;
        }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return null; } }
        public string contentType { get { return m_ContentType; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string m_Name;
        private readonly byte[] m_Data;
        private readonly string m_FileName;
        private readonly string m_ContentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            m_Name = string.IsNullOrEmpty(name) ? "file" : name;
            m_Data = data;
            m_FileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            m_ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return m_FileName; } }
        public string contentType { get { return m_ContentType; } }
    }
}
