/*
 * Compresses and restores data: the byte-array methods use Brotli and the stream methods use GZip.
 * Each stream method buffers its whole result in a new MemoryStream rewound to position 0, which
 * the caller must dispose.
 */
using System.IO.Compression;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class CompressionManager
    {
        public byte[] Compress(byte[] data)
        {
            using var ms = new MemoryStream();
            // Closing the Brotli stream here flushes its last block before ToArray, and ToArray
            // still works after the MemoryStream has been closed.
            using (var br = new BrotliStream(ms, CompressionLevel.Fastest))
            {
                br.Write(data, 0, data.Length);
            }

            return ms.ToArray();
        }

        public byte[] Decompress(byte[] compressedData)
        {
            using var ms = new MemoryStream(compressedData);
            using var output = new MemoryStream();
            using (var br = new BrotliStream(ms, CompressionMode.Decompress))
                br.CopyTo(output);

            return output.ToArray();
        }

        public Stream CreateCompressStream(Stream input)
        {
            var outputStream = new MemoryStream();

            using (var gzip = new GZipStream(
                outputStream,
                CompressionLevel.Fastest,
                leaveOpen: true))
            {
                // Reads from the input's current position. The GZip footer is written when gzip is
                // disposed, and leaveOpen keeps outputStream usable afterwards for the rewind.
                input.CopyTo(gzip);
            }

            outputStream.Position = 0;
            return outputStream;
        }

        public Stream CreateDecompressStream(Stream input)
        {
            using var gzip = new GZipStream(
                input,
                CompressionMode.Decompress,
                leaveOpen: true);

            var ms = new MemoryStream();
            gzip.CopyTo(ms);
            ms.Position = 0;

            return ms;
        }
    }
}
