/*
 * Encrypts and decrypts backup data with AES-256-GCM under one key that the constructor derives
 * from a password and salt, and hashes files with SHA-256. Encrypt, Decrypt and the two stream
 * methods all write or read one layout: a 12-byte nonce, then a 16-byte tag, then ciphertext as
 * long as the plaintext. EncryptLargeFileAsync instead writes a series of such records, one per
 * block read, each with a 4-byte length before its ciphertext. The stream methods read their whole
 * input into memory before working on it.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine;

public class CryptoManager
{
    private readonly byte[] _key;

    public CryptoManager(string masterPassword, string salt)
    {
        // A blank password or salt is refused: a fixed fallback would give every install the same key.
        if (string.IsNullOrWhiteSpace(masterPassword) || string.IsNullOrWhiteSpace(salt))
            throw new ArgumentException("Ana parola ve tuz boş olamaz.");

        // PBKDF2 with SHA-256 and 10,000 iterations is deterministic, so the same password and
        // salt always give the same 32-byte key, which is what lets data encrypted by one instance
        // be decrypted by another.
        using var deriveBytes = new Rfc2898DeriveBytes(
            masterPassword,
            Encoding.UTF8.GetBytes(salt),
            10000,
            HashAlgorithmName.SHA256);
        _key = deriveBytes.GetBytes(32); // AES-256
    }

    public byte[] Encrypt(byte[] data)
    {
        using var aes = new AesGcm(_key);
        // A fresh random 12-byte nonce on every call, because GCM must never reuse a nonce under
        // the same key.
        var nonce = new byte[AesGcm.NonceByteSizes.MaxSize];
        RandomNumberGenerator.Fill(nonce);

        var ciphertext = new byte[data.Length];
        var tag = new byte[AesGcm.TagByteSizes.MaxSize];
        aes.Encrypt(nonce, data, ciphertext, tag);

        // Output is 28 bytes longer than the input: a 100-byte plaintext becomes nonce at bytes
        // 0–11, tag at 12–27 and ciphertext at 28–127.
        var result = new byte[nonce.Length + tag.Length + ciphertext.Length];
        System.Buffer.BlockCopy(nonce, 0, result, 0, nonce.Length);
        System.Buffer.BlockCopy(tag, 0, result, nonce.Length, tag.Length);
        System.Buffer.BlockCopy(ciphertext, 0, result, nonce.Length + tag.Length, ciphertext.Length);

        return result;
    }

    /// <summary>
    /// Reads the layout Encrypt writes; input shorter than 28 bytes fails in the copies, and a
    /// wrong key or any altered byte makes AesGcm.Decrypt throw instead of returning plaintext.
    /// </summary>
    public byte[] Decrypt(byte[] encryptedData)
    {
        using var aes = new AesGcm(_key);
        var nonceSize = AesGcm.NonceByteSizes.MaxSize;
        var tagSize = AesGcm.TagByteSizes.MaxSize;

        var nonce = new byte[nonceSize];
        var tag = new byte[tagSize];
        Buffer.BlockCopy(encryptedData, 0, nonce, 0, nonceSize);
        Buffer.BlockCopy(encryptedData, nonceSize, tag, 0, tagSize);

        var ciphertextLength = encryptedData.Length - nonceSize - tagSize;
        var ciphertext = new byte[ciphertextLength];
        Buffer.BlockCopy(encryptedData, nonceSize + tagSize, ciphertext, 0, ciphertextLength);

        var plaintext = new byte[ciphertextLength];
        aes.Decrypt(nonce, ciphertext, tag, plaintext);

        return plaintext;
    }
    /// <summary>
    /// Same layout and checks as Decrypt, but it takes the record from a stream and returns the
    /// plaintext in a new MemoryStream positioned at zero.
    /// </summary>
    public Stream CreateDecryptStream(Stream input)
    {
        using var ms = new MemoryStream();
        input.CopyTo(ms);
        var fullData = ms.ToArray();

        var nonceSize = AesGcm.NonceByteSizes.MaxSize;
        var tagSize = 16; // AES-GCM standartı

        var nonce = new byte[nonceSize];
        var tag = new byte[tagSize];
        Buffer.BlockCopy(fullData, 0, nonce, 0, nonceSize);
        Buffer.BlockCopy(fullData, nonceSize, tag, 0, tagSize);

        var cipherTextLength = fullData.Length - nonceSize - tagSize;
        var ciphertext = new byte[cipherTextLength];
        Buffer.BlockCopy(fullData, nonceSize + tagSize, ciphertext, 0, cipherTextLength);

        var plaintext = new byte[cipherTextLength];

        // AesGcm motorunu doğrudan çağırıyoruz, ekstra sarmalayıcı yok
        using var aes = new AesGcm(_key, 16);
        aes.Decrypt(nonce, ciphertext, tag, plaintext);

        return new MemoryStream(plaintext);
    }
    /// <summary>
    /// BitConverter gives text like "AB-CD-…"; removing the dashes and lowering it yields a
    /// 64-character lowercase hex string.
    /// </summary>
    public string CalculateFileHash(string filePath)
    {
        using var sha256 = SHA256.Create();
        using var stream = File.OpenRead(filePath);

        var hash = sha256.ComputeHash(stream);

        return BitConverter.ToString(hash)
            .Replace("-", "")
            .ToLowerInvariant();
    }

    /// <summary>
    /// Writes the same nonce–tag–ciphertext layout as Encrypt, so Decrypt or CreateDecryptStream
    /// can read its output.
    /// </summary>
    public Stream CreateEncryptStream(Stream input)
    {
        var outputStream = new MemoryStream();

        using var aes = new AesGcm(_key, 16);
        var nonce = new byte[AesGcm.NonceByteSizes.MaxSize];
        RandomNumberGenerator.Fill(nonce);

        using var tempMs = new MemoryStream();
        input.CopyTo(tempMs);
        var plainBytes = tempMs.ToArray();

        var cipherBytes = new byte[plainBytes.Length];
        var tag = new byte[16];

        aes.Encrypt(nonce, plainBytes, cipherBytes, tag);

        outputStream.Write(nonce, 0, nonce.Length); // 12 Byte (Nonce)
        outputStream.Write(tag, 0, tag.Length);     // 16 Byte (Tag)
        outputStream.Write(cipherBytes, 0, cipherBytes.Length);

        outputStream.Position = 0; // Hedefe dosyanın baştan okunacağını bildir

        return outputStream;
    }

    /// <summary>
    /// Encrypts one buffer at a time, so memory stays near one 1 MB buffer, with a new nonce for
    /// each block; each record is nonce (12 bytes), tag (16), block length (4 bytes in machine byte
    /// order), then ciphertext. A read can return fewer bytes than the buffer, and the length field
    /// records how many bytes each block actually holds.
    /// </summary>
    public async Task EncryptLargeFileAsync(string inputPath, string outputPath)
    {
        using var aes = new AesGcm(_key, 16);
        using var inputStream = File.OpenRead(inputPath);
        using var outputStream = File.Create(outputPath);

        // 1MB chunk size
        var buffer = new byte[1024 * 1024];
        int bytesRead;

        // The loop ends when a read returns 0, so an empty input file gives an empty output file.
        while ((bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            var nonce = new byte[AesGcm.NonceByteSizes.MaxSize];
            RandomNumberGenerator.Fill(nonce);

            var tag = new byte[16];
            var ciphertext = new byte[bytesRead];

            aes.Encrypt(nonce, buffer.AsSpan(0, bytesRead), ciphertext, tag);

            // Yazım sırası: Nonce + Tag + Blok boyutu + Ciphertext
            // Bu sırayı dekripsiyonda da aynı korumalıyız.
            await outputStream.WriteAsync(nonce);
            await outputStream.WriteAsync(tag);
            await outputStream.WriteAsync(BitConverter.GetBytes(bytesRead)); // Blok boyutunu yazmak dekriptörün işini kolaylaştırır
            await outputStream.WriteAsync(ciphertext);
        }
    }
}
