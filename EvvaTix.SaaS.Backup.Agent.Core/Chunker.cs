/*
 * Splits a stream into chunks of at most 4 MiB, yielding each chunk with its byte offset, its
 * length and a lowercase hex SHA-256 hash.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Security.Cryptography;

public class Chunker
{
    public const int ChunkSize = 4 * 1024 * 1024;

    public async IAsyncEnumerable<ChunkData> ProcessStreamAsync(
        Stream stream,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken token
    )
    {
        byte[] buffer = new byte[ChunkSize];

        long offset = 0;

        while (true)
        {
            int read = await stream.ReadAsync(
                buffer,
                0,
                ChunkSize,
                token
            );

            if (read == 0)
                break;

            // Copied out because the read buffer is reused on the next pass. A short read gives a
            // smaller chunk, so small chunks can appear anywhere, not only at the end. For
            // example, 10 MiB delivered in full reads gives offsets 0, 4194304 and 8388608.
            byte[] data = new byte[read];

            Buffer.BlockCopy(
                buffer,
                0,
                data,
                0,
                read
            );

            yield return new ChunkData
            {
                Data = data,
                Offset = offset,
                Size = read,
                Hash = Hash(data)
            };

            offset += read;
        }
    }

    private string Hash(byte[] data)
    {
        using var sha = SHA256.Create();

        return Convert.ToHexString(
            sha.ComputeHash(data)
        ).ToLower();
    }
}
