/*
 * Holds the backup agent's settings as one record and protects its secret fields at rest. A key is
 * built once per process from the SHA-256 of a fixed prefix joined with the machine name and the
 * running account's user name. TransformSecrets runs either Protect or Unprotect over a fixed list
 * of secret properties and rewrites them in place. Callers must pair the calls: PrepareForSave
 * before a write and PrepareForUse after a read. Each call rewrites the same properties, so a
 * second PrepareForSave on values that are already encrypted encrypts them again.
 */
using System.Security.Cryptography;
using System.Text;

namespace EvvaTix.SaaS.Backup.Shared.Models;

/// <summary>
/// The agent's single settings record (Id 1). Secret fields are kept AES-encrypted in the store
/// with a key derived from this machine and user: PrepareForSave encrypts them before a write and
/// PrepareForUse decrypts them after a read.
/// </summary>
public class AppSettings
{
    public int Id { get; set; } = 1;

    // Device and tenant
    public string TenantId { get; set; } = string.Empty;
    public string TenantIdentifier { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>
    /// Read from Environment.MachineName each time an instance is constructed, before any object
    /// initializer assigns another value.
    /// </summary>
    public string DeviceFriendlyName { get; set; } = Environment.MachineName;
    public string DeviceIpAddress { get; set; } = string.Empty;
    /// <summary>
    /// Guid.Empty until assigned; it is not among the properties that TransformSecrets encrypts.
    /// </summary>
    public Guid ApiKey { get; set; }
    public string AgentToken { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = string.Empty;
    public string ApplicationCode { get; set; } = string.Empty;
    public string? ApplicationVersion { get; set; }
    public string ApplicationUpdateUrl { get; set; } = string.Empty;
    public bool IsApiVerified { get; set; }
    public bool IsClientRegistered { get; set; }
    public DateTime? LastVerifiedAt { get; set; }
    public DateTime? LastHeartbeat { get; set; }
    public DateTime? LastSyncDate { get; set; }
    public string LastConfigHash { get; set; } = string.Empty;
    public bool IsServicePaused { get; set; }
    public int CurrentJobProgress { get; set; }
    public bool MinimizeToTrayOnClose { get; set; } = true;

    // User
    public string UserEmail { get; set; } = string.Empty;
    public string UserFullName { get; set; } = string.Empty;
    public string UserPhone { get; set; } = string.Empty;

    // Storage and keys
    public string CloudEndpoint { get; set; } = string.Empty;
    public string CloudAccessKey { get; set; } = string.Empty;
    public string CloudSecretKey { get; set; } = string.Empty;
    public string MasterPassword { get; set; } = string.Empty;
    public string Salt { get; set; } = string.Empty;
    public string ShadowCopyPath { get; set; } = string.Empty;
    public string GlobalDatabaseDumpPath { get; set; } = string.Empty;
    public bool IsExplorerPasswordProtected { get; set; }
    public string ExplorerAccessPassword { get; set; } = string.Empty;

    // Policies
    public int DefaultDatabaseRetentionDays { get; set; } = 30;
    public int DefaultFileRetentionDays { get; set; } = 30;
    public bool EnforceStrongPassword { get; set; }
    public int MinPasswordLength { get; set; } = 8;
    public int PasswordExpiryDays { get; set; }

    // Notifications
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
    public int NotificationTimeoutSeconds { get; set; } = 30;
    public bool NotificationAddCancelLink { get; set; }

    // Ransomware detection: weights add up to a 0-100 score, entropy is in bits per byte (0-8).
    public bool EnableRansomwareDetection { get; set; }
    public bool EnableAutoPanic { get; set; }
    public int MinFileSizeForDetectionKb { get; set; } = 4;
    public int MonitorWindowSize { get; set; } = 50;
    /// <summary>
    /// With the defaults 40 + 30 + 30, the three weights total exactly 100, the top of the score
    /// range.
    /// </summary>
    public double ExtensionWeight { get; set; } = 40;
    public double EntropyWeight { get; set; } = 30;
    public double ChangeRateWeight { get; set; } = 30;
    /// <summary>
    /// The defaults 7.5 and 7.95 sit just under the ceiling of 8 bits per byte, which random or
    /// encrypted data approaches.
    /// </summary>
    public double EntropyThreshold { get; set; } = 7.5;
    public double EntropyDangerThreshold { get; set; } = 7.95;
    public double WarningThreshold { get; set; } = 40;
    public double StopThreshold { get; set; } = 70;

    /// <summary>
    /// Computed once at type initialization. SHA-256 yields 32 bytes, so Aes runs with a 256-bit
    /// key. Because the input includes Environment.MachineName and Environment.UserName, a process
    /// on another machine or under another account derives a different key and cannot recover
    /// values saved here.
    /// </summary>
    private static readonly byte[] Key = SHA256.HashData(
        Encoding.UTF8.GetBytes($"EvvaTix.Backup.Settings|{Environment.MachineName}|{Environment.UserName}"));

    /// <summary>Turns every non-empty secret into base64 of IV + AES-CBC cipher text.</summary>
    public void PrepareForSave() => TransformSecrets(Protect);

    /// <summary>Reverses PrepareForSave; the key only matches on the machine and user that saved.</summary>
    public void PrepareForUse() => TransformSecrets(Unprotect);

    /// <summary>
    /// Rewrites the ten listed secret properties in place through the given transform. Every other
    /// property, Salt and the Twilio account SID included, is left as it stands.
    /// </summary>
    private void TransformSecrets(Func<string, string> transform)
    {
        // Null and empty strings come back unchanged, so an unset secret stays empty in the store
        // and Unprotect is never handed an empty value.
        string TransformIfSet(string v) => string.IsNullOrEmpty(v) ? v : transform(v);
        AgentToken = TransformIfSet(AgentToken);
        CloudAccessKey = TransformIfSet(CloudAccessKey);
        CloudSecretKey = TransformIfSet(CloudSecretKey);
        MasterPassword = TransformIfSet(MasterPassword);
        ExplorerAccessPassword = TransformIfSet(ExplorerAccessPassword);
        NotificationSmsVatanApiKey = TransformIfSet(NotificationSmsVatanApiKey);
        NotificationSmsTwilioAuthToken = TransformIfSet(NotificationSmsTwilioAuthToken);
        NotificationWhatsAppVatanApiKey = TransformIfSet(NotificationWhatsAppVatanApiKey);
        NotificationWhatsAppVatanPassword = TransformIfSet(NotificationWhatsAppVatanPassword);
        NotificationWhatsAppTwilioToken = TransformIfSet(NotificationWhatsAppTwilioToken);
    }

    /// <summary>
    /// Aes.Create supplies a fresh random IV on each call, so the same plain text gives a different
    /// result every time. Example: a 5-byte secret is padded (PKCS7) to one 16-byte block; with the
    /// 16-byte IV in front that makes 32 bytes, which base64 turns into 44 characters.
    /// </summary>
    private static string Protect(string plain)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        // aes.IV is read twice, and both reads return the same IV because this instance generates
        // it only once.
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }

    /// <summary>
    /// Expects the layout Protect writes: bytes 0-15 are the IV and the rest is cipher text. Input
    /// that is not base64 throws FormatException, and a wrong key or altered bytes usually throws
    /// CryptographicException at the padding check.
    /// </summary>
    private static string Unprotect(string stored)
    {
        var bytes = Convert.FromBase64String(stored);
        using var aes = Aes.Create();
        aes.Key = Key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
    }
}
