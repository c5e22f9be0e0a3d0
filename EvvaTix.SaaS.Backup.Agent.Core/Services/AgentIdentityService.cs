/*
 * Registers this agent with the backup server and keeps its identity in locally stored settings,
 * which are read and written through DatabaseService. Both registration paths first make sure a
 * device ID exists. They then POST the same kind of request to the tenants register-agent
 * endpoint, with up to five attempts and exponential waits between them. EnsureRegisteredAsync
 * returns early for settings that are already verified and throws when it fails, while
 * RegisterAsync reports failure through its result tuple and copies the server's full
 * configuration into settings. Every successful path saves the changed settings before returning,
 * and GetRuntimeIdentity reads the tenant and device IDs back from them.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class AgentIdentityService : IAgentIdentityService
{
    private readonly LocalDbContext _db;
    private readonly HttpClient _http;
    /// <summary>
    /// Loads and saves the AppSettings that every method here reads and changes.
    /// </summary>
    private readonly DatabaseService _databaseService;

    public AgentIdentityService(LocalDbContext db, HttpClient http, DatabaseService databaseService)
    {
        _db = db;
        _http = http;
        _databaseService = databaseService;
    }

    /// <summary>
    /// Falls back to a fresh default AppSettings when nothing is stored; that instance is only
    /// persisted once EnsureMachineId or a registration saves it.
    /// </summary>
    public AppSettings GetSettings()
        => _databaseService.GetSettings() ?? new AppSettings();

    /// <summary>
    /// Returns the stored settings when they are already verified; otherwise registers with up to 5
    /// attempts and throws once all of them fail, or at once when the server refuses the request.
    /// </summary>
    public async Task<AppSettings> EnsureRegisteredAsync(CancellationToken token)
    {
        var settings = GetSettings();
        // Runs before the verified check, so even an already verified agent gets a device ID saved
        // if it has none.
        EnsureMachineId(settings);

        if (settings.IsApiVerified)
            return settings;

        // Unlike RegisterAsync, this request carries no ApplicationCode, and only the agent token
        // is taken from the reply.
        var request = new AgentRegisterRequestDto
        {
            ApiKey = settings.ApiKey,
            DeviceId = settings.DeviceId,
            DeviceName = Environment.MachineName,
            DeviceFriendlyName = settings.DeviceFriendlyName,
            OS = Environment.OSVersion.ToString(),
            IpAddress = settings.DeviceIpAddress,
            UserEmail = settings.UserEmail,
            UserFullName = settings.UserFullName,
            UserPhone = settings.UserPhone
        };

        var url = $"{settings.ApiBaseUrl}/api/tenants/register-agent";

        int maxRetry = 5;
        int attempt = 1;

        while (attempt <= maxRetry)
        {
            try
            {
                Console.WriteLine($"Agent register attempt #{attempt}");

                var response = await _http.PostAsJsonAsync(url, request, token);
                // A refused request is not retried: the server's reason is thrown at once. Any
                // other non-success status throws here and is retried like a network failure.
                if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                    throw new UnauthorizedAccessException("Kayıt Reddedildi: " + await response.Content.ReadAsStringAsync(token));
                response.EnsureSuccessStatusCode();

                var result = await response.Content.ReadFromJsonAsync<RegisterResponse>(token);

                // If the body deserializes to null, this dereference throws, and the catch below
                // counts it as a failed attempt that is retried.
                settings.AgentToken = result!.AgentToken;
                settings.IsApiVerified = true;
                settings.LastVerifiedAt = DateTime.UtcNow;

                _databaseService.SaveSettings(settings);
                return settings;
            }
            catch (Exception ex) when (ex is not UnauthorizedAccessException)
            {
                Console.WriteLine("Register error: " + ex.Message);
            }

            // Waits 2^attempt seconds between attempts: 2, 4, 8 and 16 seconds after attempts 1 to
            // 4, 30 seconds in all, with no wait after the fifth; the token cancels the wait by
            // throwing OperationCanceledException out of the method.
            if (attempt < maxRetry)
            {
                var delay = TimeSpan.FromSeconds(Math.Pow(2, attempt));
                Console.WriteLine($"Retry in {delay.TotalSeconds} seconds...");
                await Task.Delay(delay, token);
            }

            attempt++;
        }

        // Reached only when all five attempts failed with errors other than a refusal.
        throw new Exception("Agent registration failed after retries.");
    }

    /// <summary>
    /// Uses the same retry loop but never throws for HTTP or server errors: it returns (true,
    /// token, empty) on success and (false, empty, message) otherwise. On success it overwrites the
    /// tenant, cloud storage, retention, password, update and notification fields of the given
    /// settings from the reply and saves them.
    /// </summary>
    public async Task<(bool Success, string Token, string ErrorMessage)> RegisterAsync(
        AppSettings settings,
        CancellationToken token)
    {
        EnsureMachineId(settings);

        var request = new AgentRegisterRequestDto
        {
            ApiKey = settings.ApiKey,
            DeviceId = settings.DeviceId,
            DeviceName = Environment.MachineName,
            DeviceFriendlyName = settings.DeviceFriendlyName,
            OS = Environment.OSVersion.ToString(),
            IpAddress = settings.DeviceIpAddress,
            UserEmail = settings.UserEmail,
            UserFullName = settings.UserFullName,
            UserPhone = settings.UserPhone,
            ApplicationCode = settings.ApplicationCode
        };

        var url = $"{settings.ApiBaseUrl}/api/tenants/register-agent";

        int maxRetry = 5;
        int attempt = 1;

        while (attempt <= maxRetry)
        {
            try
            {
                Console.WriteLine($"Agent register attempt #{attempt}");

                var response = await _http.PostAsJsonAsync(url, request, token);

                // A 400, 401 or 403 is final: the server's body text is returned as the error
                // without retrying.
                if (response.StatusCode == HttpStatusCode.BadRequest ||
                    response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    var errorText = await response.Content.ReadAsStringAsync();
                    return (false, string.Empty, "Kayıt Reddedildi: " + errorText);
                }

                // Other non-success codes throw HttpRequestException here and go to the retrying
                // catch below.
                response.EnsureSuccessStatusCode();

                var result = await response.Content.ReadFromJsonAsync<AgentRegisterResponseDto>(token);

                // Success needs a non-empty AgentToken. A reply with only a Message returns that
                // message, and a reply with neither falls through to the next attempt at once,
                // with no wait.
                if (result != null && !string.IsNullOrEmpty(result.AgentToken))
                {
                    settings.TenantId = result.TenantId.ToString();
                    settings.TenantIdentifier = result.TenantIdentifier;
                    settings.AgentToken = result.AgentToken;
                    settings.IsClientRegistered = true;
                    settings.IsApiVerified = true;
                    settings.LastVerifiedAt = DateTime.UtcNow;

                    settings.CloudEndpoint = result.CloudEndpoint;
                    settings.CloudAccessKey = result.AccessKey;
                    settings.CloudSecretKey = result.SecretKey;
                    settings.DefaultDatabaseRetentionDays = result.DefaultDatabaseRetentionDays;
                    settings.DefaultFileRetentionDays = result.DefaultFileRetentionDays;
                    settings.EnforceStrongPassword = result.EnforceStrongPassword;
                    settings.MinPasswordLength = result.MinPasswordLength;
                    settings.PasswordExpiryDays = result.PasswordExpiryDays;
                    settings.ApplicationVersion = result.ApplicationVersion;
                    settings.ApplicationUpdateUrl = result.ApplicationUpdateUrl;
                    settings.MasterPassword = result.MasterPassword;
                    settings.Salt = result.Salt;

                    settings.NotificationSmsActiveProvider = result.NotificationSmsActiveProvider;
                    settings.NotificationSmsVatanApiKey = result.NotificationSmsVatanApiKey;
                    settings.NotificationSmsVatanSender = result.NotificationSmsVatanSender;
                    settings.NotificationSmsTwilioAccountSid = result.NotificationSmsTwilioAccountSid;
                    settings.NotificationSmsTwilioAuthToken = result.NotificationSmsTwilioAuthToken;
                    settings.NotificationSmsTwilioFromNumber = result.NotificationSmsTwilioFromNumber;
                    settings.NotificationWhatsAppActiveProvider = result.NotificationWhatsAppActiveProvider;
                    settings.NotificationWhatsAppVatanApiKey = result.NotificationWhatsAppVatanApiKey;
                    settings.NotificationWhatsAppVatanRegisteredPhone = result.NotificationWhatsAppVatanRegisteredPhone;
                    settings.NotificationWhatsAppVatanPassword = result.NotificationWhatsAppVatanPassword;
                    settings.NotificationWhatsAppVatanRegId = result.NotificationWhatsAppVatanRegId;
                    settings.NotificationWhatsAppTwilioSid = result.NotificationWhatsAppTwilioSid;
                    settings.NotificationWhatsAppTwilioToken = result.NotificationWhatsAppTwilioToken;
                    settings.NotificationWhatsAppTwilioFromNumber = result.NotificationWhatsAppTwilioFromNumber;
                    settings.NotificationTimeoutSeconds = result.NotificationTimeoutSeconds;
                    settings.NotificationAddCancelLink = result.NotificationAddCancelLink;

                    _databaseService.SaveSettings(settings);

                    return (true, result.AgentToken, string.Empty);
                }
                else if (result != null && !string.IsNullOrEmpty(result.Message))
                {
                    return (false, string.Empty, result.Message);
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Network failures and non-success statuses retry after 2^attempt seconds (2, 4,
                // 8, 16), and the fifth failure returns the connection error. A cancellation
                // during this wait propagates out of the method instead of returning a tuple.
                if (attempt >= maxRetry)
                {
                    return (false, string.Empty, "Sunucuya bağlanılamadı: " + httpEx.Message);
                }
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt)), token);
            }
            catch (Exception ex)
            {
                // Any other exception ends registration at once without retrying, including a JSON
                // error or a TaskCanceledException from a cancelled token or an HttpClient
                // timeout.
                return (false, string.Empty, "Sistem Hatası: " + ex.Message);
            }

            attempt++;
        }

        // Reached only after five replies that carried neither a token nor a message.
        return (false, string.Empty, "Kayıt işlemi bilinmeyen bir nedenle başarısız oldu.");
    }

    /// <summary>
    /// Reads settings fresh on every call; TenantId is only filled by a registration, so on an
    /// unregistered agent it can be null.
    /// </summary>
    public (string? TenantId, string? DeviceId) GetRuntimeIdentity()
    {
        var settings = GetSettings();
        return (settings.TenantId, settings.DeviceId);
    }

    /// <summary>
    /// Keeps an existing non-blank DeviceId. Otherwise it uses the hardware machine ID, or, when
    /// that is blank or "UNKNOWN", "GEN-" plus the first 12 hex digits of a new GUID in upper case,
    /// 16 characters in all. The new ID is saved at once, so it persists even when the registration
    /// that follows fails, and the same ID is sent on every later attempt.
    /// </summary>
    private string EnsureMachineId(AppSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.DeviceId))
            return settings.DeviceId;

        string generatedId = HardwareInfoService.GetMachineId();

        if (string.IsNullOrWhiteSpace(generatedId) || generatedId == "UNKNOWN")
        {
            generatedId = "GEN-" + Guid.NewGuid().ToString("N")[..12].ToUpper();
        }

        settings.DeviceId = generatedId;
        _databaseService.SaveSettings(settings);

        return generatedId;
    }
}
