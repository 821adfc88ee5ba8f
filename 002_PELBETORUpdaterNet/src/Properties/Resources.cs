/*
 * Copies the manifest resource named exactly "ZipExtractor.exe" from this assembly into a new byte
 * array on every access. The resource must be embedded under that exact name.
 */
using System.IO;

namespace PELBETOR.UpdaterNet.Properties
{
    /// <summary>
    /// ZipExtractor.exe nhúng trong dll
    /// </summary>
    internal static class Resources
    {
        internal static byte[] ZipExtractor
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("ZipExtractor.exe"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
