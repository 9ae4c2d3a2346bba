using System;
using System.IO;

/// <summary>
/// Tells the family of a media file from its extension, using the extension lists of Constants.
/// </summary>
public static class MimeTypeMap
{
    /// <summary>
    /// "image", "video" or "audio"; "application" for any other extension.
    /// </summary>
    public static string GetMimeFamily(string path)
    {
        string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
        if (Array.IndexOf(Constants.ImageExt, ext) >= 0)
        {
            return "image";
        }
        if (Array.IndexOf(Constants.VideoExt, ext) >= 0)
        {
            return "video";
        }
        if (Array.IndexOf(Constants.AudioExt, ext) >= 0)
        {
            return "audio";
        }
        return "application";
    }
}
