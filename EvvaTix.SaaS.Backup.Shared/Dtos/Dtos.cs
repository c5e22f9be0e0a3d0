/*
 * Plain data carriers passed between the agent's layers: backup run results and their item lines,
 * transfer results, threat summaries and warnings, registration requests and responses,
 * restore-preview counts, and a simple result pair. BackupResultDto feeds BackupReportDocument and
 * ThreatSummary feeds ThreatReportDocument. Except for BackupItemDetailDto.StatusText, no value is
 * computed from another, so producers must keep related fields consistent themselves. Strings
 * default to empty and lists to empty lists, so they are never null unless a caller sets them so.
 */
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Shared.Dtos;

/// <summary>Outcome of one backup run with a line per item, as reported and sent by mail.</summary>
public class BackupResultDto
{
    public string JobName { get; set; } = string.Empty;
    /// <summary>
    /// BackupReportDocument passes both times through ToLocalTime before printing them.
    /// </summary>
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public List<BackupItemDetailDto> Items { get; set; } = new();
    /// <summary>
    /// These counters are independent of Items; the report prints them as they are set here.
    /// </summary>
    public int TotalItems { get; set; }
    public int SuccessCount { get; set; }
    public int FailedCount { get; set; }
    /// <summary>
    /// A total in bytes, held as a long so that totals above 2 GB do not overflow.
    /// </summary>
    public long TotalSizeByte { get; set; }
    /// <summary>
    /// Stays null until a caller stores rendered PDF bytes here.
    /// </summary>
    public byte[]? PdfContent { get; set; }
    public string? AgentUserEmail { get; set; }
    public string? AgentUserName { get; set; }
    public string? AgentName { get; set; }
    /// <summary>
    /// Defaults to Guid.Empty when never set.
    /// </summary>
    public Guid TenantId { get; set; }
}

public class BackupItemDetailDto
{
    public string ItemName { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public bool IsSuccess { get; set; }
    public long FileSize { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Read-only and derived on each read, so it cannot disagree with IsSuccess.
    /// </summary>
    public string StatusText => IsSuccess ? "Başarılı" : "Hatalı";
}

/// <summary>
/// Totals and counts are separate settable fields, not computed from Chunks. IsSuccess defaults to
/// false, so a result that is never marked successful reads as failed.
/// </summary>
public class TransferResult
{
    public List<ChunkDescriptor> Chunks { get; set; } = new();
    public long TotalOriginalSize { get; set; }
    public long TotalCompressedSize { get; set; }
    public int TotalChunks { get; set; }
    public int NewChunksUploaded { get; set; }
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
}

public class ThreatSummary
{
    public string JobName { get; set; } = string.Empty;
    public List<string> RansomwareFiles { get; set; } = new();
    public List<string> SuspiciousFiles { get; set; } = new();
    /// <summary>
    /// These flags are set separately from the lists. ThreatReportDocument chooses its title from
    /// the flags and its counts from the lists.
    /// </summary>
    public bool HasRansomware { get; set; }
    public bool HasSuspicious { get; set; }
}

/// <summary>The user's answer to a threat warning, as reported to the platform.</summary>
public class ThreatResultDto
{
    public string? AgentName { get; set; }
    public string? AgentUserName { get; set; }
    public string? AgentUserEmail { get; set; }
    public string JobName { get; set; } = string.Empty;
    /// <summary>
    /// Set independently of the file counts and lists below.
    /// </summary>
    public bool IsCritical { get; set; }
    public int RansomwareFileCount { get; set; }
    public int SuspiciousFileCount { get; set; }
    public List<string> RansomwareFiles { get; set; } = new();
    public List<string> SuspiciousFiles { get; set; } = new();
    public byte[]? PdfContent { get; set; }
    public Guid TenantId { get; set; }
}

public class ThreatItemDisplay
{
    public string FilePath { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    /// <summary>Hex colour such as "#D32F2F".</summary>
    public string Color { get; set; } = string.Empty;
    public string DetectionReason { get; set; } = string.Empty;
}

public class AgentRegisterRequestDto
{
    /// <summary>
    /// Sent as a Guid, so a missing key reads as Guid.Empty.
    /// </summary>
    public Guid ApiKey { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string DeviceFriendlyName { get; set; } = string.Empty;
    public string OS { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public string UserEmail { get; set; } = string.Empty;
    public string UserFullName { get; set; } = string.Empty;
    public string UserPhone { get; set; } = string.Empty;
    public string ApplicationCode { get; set; } = string.Empty;
}

/// <summary>What the server hands a newly registered agent.</summary>
public class AgentRegisterResponseDto
{
    /// <summary>
    /// Value-type fields default to 0 or false when the server omits them, for example a
    /// NotificationTimeoutSeconds or retention day count of 0, so callers must decide what zero
    /// means.
    /// </summary>
    public Guid TenantId { get; set; }
    public string TenantIdentifier { get; set; } = string.Empty;
    public string AgentToken { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string CloudEndpoint { get; set; } = string.Empty;
    public string AccessKey { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
    public string ApplicationVersion { get; set; } = string.Empty;
    public string ApplicationUpdateUrl { get; set; } = string.Empty;
    public string MasterPassword { get; set; } = string.Empty;
    public string Salt { get; set; } = string.Empty;
    public int DefaultDatabaseRetentionDays { get; set; }
    public int DefaultFileRetentionDays { get; set; }
    public bool EnforceStrongPassword { get; set; }
    public int MinPasswordLength { get; set; }
    public int PasswordExpiryDays { get; set; }
    /// <summary>
    /// The provider credentials arrive as plain strings, empty when the server sends none.
    /// </summary>
    public string NotificationSmsActiveProvider { get; set; } = string.Empty;
    public string NotificationSmsVatanApiKey { get; set; } = string.Empty;
    public string NotificationSmsVatanSender { get; set; } = string.Empty;
    public string NotificationSmsTwilioAccountSid { get; set; } = string.Empty;
    public string NotificationSmsTwilioAuthToken { get; set; } = string.Empty;
    public string NotificationSmsTwilioFromNumber { get; set; } = string.Empty;
    public string NotificationWhatsAppActiveProvider { get; set; } = string.Empty;
    public string NotificationWhatsAppVatanApiKey { get; set; } = string.Empty;
    public string NotificationWhatsAppVatanRegisteredPhone { get; set; } = string.Empty;
    public string NotificationWhatsAppVatanPassword { get; set; } = string.Empty;
    public string NotificationWhatsAppVatanRegId { get; set; } = string.Empty;
    public string NotificationWhatsAppTwilioSid { get; set; } = string.Empty;
    public string NotificationWhatsAppTwilioToken { get; set; } = string.Empty;
    public string NotificationWhatsAppTwilioFromNumber { get; set; } = string.Empty;
    public int NotificationTimeoutSeconds { get; set; }
    public bool NotificationAddCancelLink { get; set; }
}

/// <summary>
/// Carries only the token.
/// </summary>
public class RegisterResponse
{
    public string AgentToken { get; set; } = string.Empty;
}

/// <summary>Counts of a restore preview: what a restore would add, change or leave.</summary>
public class DiffResult
{
    /// <summary>
    /// The counters are stored apart from Details and are not derived from it.
    /// </summary>
    public int New { get; set; }
    public int Modified { get; set; }
    public int Unchanged { get; set; }
    public int Deleted { get; set; }
    public int Conflicts { get; set; }
    public List<DiffFileDetail> Details { get; set; } = new();
    public long EstimatedRestoreSize { get; set; }
}

public class DiffFileDetail
{
    public string Path { get; set; } = string.Empty;
    /// <summary>
    /// DiffType has only New, Modified and Deleted, so unchanged or conflicting files can be
    /// counted above but not described by a detail's ChangeType.
    /// </summary>
    public DiffType ChangeType { get; set; }
    public long BackupSize { get; set; }
    public long TargetSize { get; set; }
    /// <summary>
    /// Defaults to DateTime.MinValue when no target file time is set.
    /// </summary>
    public DateTime TargetModified { get; set; }
}

public class TaskResult
{
    /// <summary>
    /// Both values are get-only and set once here, so a result cannot change after it is built.
    /// </summary>
    public TaskResult(bool isSuccess, string message)
    {
        IsSuccess = isSuccess;
        Message = message;
    }

    public bool IsSuccess { get; }
    public string Message { get; }
}
