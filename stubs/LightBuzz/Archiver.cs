// Stand-in for LightBuzz Archiver: zips a folder and unzips an archive, over System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace LightBuzz.Archiver
{
    public static class Archiver
    {
        /// <summary>Zips the contents of `folder` (not the folder itself) into `archive`, replacing it when `overwrite`.</summary>
        public static void Compress(string folder, string archive, bool overwrite)
        {
            if (overwrite && File.Exists(archive))
                File.Delete(archive);
            ZipFile.CreateFromDirectory(folder, archive, CompressionLevel.Optimal, false);
        }

        /// <summary>Unzips `archive` into `folder`, replacing files that are already there.</summary>
        public static void Decompress(string archive, string folder)
        {
            ZipFile.ExtractToDirectory(archive, folder, true);
        }
    }
}
