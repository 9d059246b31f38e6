/*
 * Creates a new, uniquely named directory under the system temp path, retrying random names until
 * one is free, and returns its path.
 */
using System.IO;

namespace Alvefen.MferViewer.Common
{
    internal class Util
    {
        internal static string CreateTempDir()
        {
            var tmpPath = Path.GetTempPath();
            var tmpDir = @"";
            do
            {
                tmpDir = Path.Combine(tmpPath, Path.GetRandomFileName());
            } while (Directory.Exists(tmpDir));
            Directory.CreateDirectory(tmpDir);
            return tmpDir;
        }
    }
}
