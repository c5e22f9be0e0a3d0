/*
 * Estimates the Shannon entropy of a file, in bits per byte from 0 to 8, from up to three 64 KB
 * samples. It always samples the start, the middle when the file is over 128 KB, and the end when
 * it is over 64 KB. All samples go into one byte histogram, so the result describes the mix of
 * every byte read.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class EntropyAnalyzer
{
    private const int SampleSize =
        64 * 1024;

    public async Task<double>
        CalculateEntropyAsync(
            string filePath)
    {
        var fileInfo =
            new FileInfo(filePath);

        // An empty file returns 0 before the file is opened, which also keeps the later division
        // by the data length away from zero.
        if (fileInfo.Length == 0)
            return 0;

        using var stream =
            new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                4096,
                FileOptions.SequentialScan);

        var samples =
            new List<byte>();

        // BEGIN
        samples.AddRange(
            await ReadBlock(
                stream,
                0));

        // MIDDLE
        if (fileInfo.Length > SampleSize * 2)
        {
            var middle =
                fileInfo.Length / 2;

            samples.AddRange(
                await ReadBlock(
                    stream,
                    middle));
        }

        // END
        if (fileInfo.Length > SampleSize)
        {
            // Example: a 100 KB file gives a start block from 0 to 64 KB and an end block from 36
            // KB, so the two overlap and the shared bytes are counted twice.
            var end =
                fileInfo.Length -
                SampleSize;

            samples.AddRange(
                await ReadBlock(
                    stream,
                    end));
        }

        return CalculateEntropy(
            samples.ToArray());
    }

    private async Task<byte[]> ReadBlock(
        FileStream stream,
        long position)
    {
        var buffer =
            new byte[SampleSize];

        stream.Seek(position,
            SeekOrigin.Begin);

        var read =
            await stream.ReadAsync(
                buffer,
                0,
                SampleSize);

        // A short read at the end of a small file shrinks the buffer, so unused zero bytes don't
        // enter the histogram.
        if (read < SampleSize)
        {
            Array.Resize(
                ref buffer,
                read);
        }

        return buffer;
    }

    private double CalculateEntropy(
        byte[] data)
    {
        var counts =
            new int[256];

        foreach (var b in data)
            counts[b]++;

        double entropy = 0;

        foreach (var c in counts)
        {
            if (c == 0)
                continue;

            var p =
                (double)c /
                data.Length;

            // Each byte value present adds -p log2 p; when all 256 values are equally common the
            // total reaches 8.
            entropy -=
                p *
                Math.Log(p, 2);
        }

        return entropy;
    }
}
