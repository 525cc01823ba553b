/*
 * Byte-backed enums for MIME types and for keys of multipart form-data fields, each starting at
 * zero.
 */
namespace LansaLix.Networking
{
    public enum MimeType : byte
    {
        ApplicationJson = 0,
        TextPlain,
        FormData,
        ImagePng,
    }
}
namespace LansaLix.Networking
{
    public enum MultipartFormDataKey : byte
    {
        Content = 0,
        LogFile,
        Screenshot,
        SaveFile,
    }
}
