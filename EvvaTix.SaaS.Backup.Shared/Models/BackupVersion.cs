/*
 * Describes what one backup run stored and how its data was cut into chunks. A BackupVersion lists
 * FileEntry items, each with ChunkDescriptor records that locate its pieces by hash, offset and
 * size, and it also has a chunk list of its own. ChunkData is a cut piece held in memory, and
 * ChunkReference counts the uses of a stored hash. The remaining classes carry reports, integrity
 * results and threat detection figures, and SizeText turns byte counts into the text the screens
 * show.
 */
using EvvaTix.SaaS.Backup.Shared.Enums;
using LiteDB;

namespace EvvaTix.SaaS.Backup.Shared.Models;

/// <summary>One backup run's record: its files or dump chunks, owner and totals.</summary>
public class BackupVersion
{
    public Guid Id { get; set; }
    public Guid JobId { get; set; }
    public Guid BackupSetId { get; set; }
    public string JobLabel { get; set; } = string.Empty;
    public string JobName { get; set; } = string.Empty;
    public string RootPath { get; set; } = string.Empty;
    /// <summary>"file", "database" or "agent_internal_db".</summary>
    public string BackupType { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string TenantIdentifier { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceFriendlyName { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    /// <summary>
    /// IsDeleted and DeletedAtUtc are separate fields; nothing here sets one from the other.
    /// </summary>
    public DateTime? DeletedAtUtc { get; set; }
    public BackupKind Kind { get; set; }
    public bool UseCompression { get; set; }
    public bool UseEncryption { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsSuccessful { get; set; }
    public List<FileEntry> Files { get; set; } = new();
    public List<ChunkDescriptor> Chunks { get; set; } = new();
    public long TotalOriginalSize { get; set; }
    public long TotalCompressedSize { get; set; }
    public int TotalChunks { get; set; }
    public int NewChunksUploaded { get; set; }
}

public class FileEntry
{
    public string RelativePath { get; set; } = string.Empty;
    public long Size { get; set; }
    public DateTime LastWriteTimeUtc { get; set; }
    public List<ChunkDescriptor> Chunks { get; set; } = new();
}

/// <summary>Where a stored chunk sits in its source and how it was stored.</summary>
public class ChunkDescriptor
{
    public string Hash { get; set; } = string.Empty;
    public long Offset { get; set; }
    public long Size { get; set; }
    public bool WasCompressed { get; set; }
    public bool WasEncrypted { get; set; }
}

/// <summary>One piece cut from a stream by the chunker.</summary>
public class ChunkData
{
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public long Offset { get; set; }
    /// <summary>
    /// Size is an int while Offset is a long, so one piece stays within int range but its position
    /// in the stream can exceed it.
    /// </summary>
    public int Size { get; set; }
    public string Hash { get; set; } = string.Empty;
}

/// <summary>Reference count of a deduplicated chunk; the hash is the document id.</summary>
public class ChunkReference
{
    /// <summary>
    /// As the _id, the hash allows one reference per collection, with a single TenantId and
    /// DeviceId for it.
    /// </summary>
    [BsonId] public string Hash { get; set; } = string.Empty;
    public int ReferenceCount { get; set; }
    public string TenantId { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
}

public class BackupReport
{
    public string JobName { get; set; } = string.Empty;
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public long TotalOriginalSize { get; set; }
    public long TotalCompressedSize { get; set; }
    public int TotalChunks { get; set; }
}

/// <summary>A row of the reports screen.</summary>
public class BackupReportItem
{
    public Guid VersionId { get; set; }
    public Guid JobId { get; set; }
    public DateTime CreatedAt { get; set; }
    public long Size { get; set; }
    public int ChunkCount { get; set; }
    public string JobName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Computed from Size on every read; nothing is stored for it.
    /// </summary>
    public string FormattedSize => SizeText.Format(Size);
}

public class IntegrityReport
{
    public int TotalVersions { get; set; }
    public int TotalChunks { get; set; }
    public int MissingChunks { get; set; }
    public List<IntegrityError> Errors { get; set; } = new();
}

public class IntegrityError
{
    public Guid BackupVersionId { get; set; }
    public string ChunkHash { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

public class DetectionResult
{
    public ThreatLevel Level { get; set; }
    public string? Reason { get; set; }
    public double Score { get; set; }
    public double EntropyScore { get; set; }
    public bool ExtensionChangeDetected { get; set; }
    public bool HighChangeRate { get; set; }
}

public class ThreatSnapshot
{
    public DateTime Timestamp { get; set; }
    public double Entropy { get; set; }
    public bool ExtensionSuspicious { get; set; }
    public bool Changed { get; set; }
}

/// <summary>Byte counts as the screens show them: "512 B", "1.5 KB", "2.25 GB".</summary>
public static class SizeText
{
    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or TB is reached. Example: 1536 becomes 1.5
    /// after one step and gives "1.5 KB". 2^50 bytes stops at TB as "1024 TB". Negative input never
    /// enters the loop and stays in B, e.g. "-2048 B".
    /// </summary>
    public static string Format(long bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        double value = bytes;
        int i = 0;
        while (value >= 1024 && i < units.Length - 1) { value /= 1024; i++; }
        // The interpolation uses the current culture, so the decimal mark follows it, e.g. "1,5
        // KB" where the comma is the decimal mark. "0.##" drops trailing zeros, so 1024 bytes
        // gives "1 KB".
        return $"{value:0.##} {units[i]}";
    }
}
