/*
 * Hashes a file's contents with MD5, streamed from disk, and returns the 16-byte digest as 32
 * lowercase hex characters without dashes, or an empty string when the file does not exist.
 */
using System.Security.Cryptography;

namespace EvvaTix.SaaS.Backup.Agent.Core.Helpers
{
    public static class FileSecurityHelper
    {
        public static string CalculateMd5(string filePath)
        {
            if (!File.Exists(filePath))
                return string.Empty;

            using var md5 = MD5.Create();
            using var stream = File.OpenRead(filePath);

            var hash = md5.ComputeHash(stream);

            // Boş dosyalar da geçerli MD5'e sahiptir
            return BitConverter
                .ToString(hash)
                .Replace("-", "")
                .ToLowerInvariant();
        }
    }
}
