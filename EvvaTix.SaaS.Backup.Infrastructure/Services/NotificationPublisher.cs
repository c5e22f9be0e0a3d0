/*
 * Sends backup results and threat reports to the SaaS messaging API as JSON, after stamping them
 * with user and tenant data from the locally stored settings. Each publish builds its URL from the
 * configured base address and tries up to five POSTs with growing waits in between. It returns
 * true on the first success status and false when every attempt fails. Missing settings throw
 * before any request is made.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using System.Net.Http.Json;

namespace EvvaTix.SaaS.Backup.Infrastructure.Services
{
    public class NotificationPublisher : INotificationPublisher
    {
        private readonly HttpClient _httpClient;
        private readonly DatabaseService _databaseService;

        public NotificationPublisher(
            HttpClient httpClient,
            DatabaseService databaseService)
        {
            _httpClient = httpClient;
            _databaseService = databaseService;
        }

        public bool IsConnected => true;

        public async Task<bool> PublishResultAsync(BackupResultDto result)
        {
            // Settings are read on every call, so a change to the stored configuration applies
            // from the next publish.
            var cfg = _databaseService.GetSettings();

            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ApiBaseUrl))
            {
                throw new InvalidOperationException("API bağlantı ayarları bulunamadı.");
            }

            // Both email and full name are required because both are copied onto the result before
            // it is sent.
            if (string.IsNullOrWhiteSpace(cfg.UserEmail) || string.IsNullOrWhiteSpace(cfg.UserFullName))
            {
                throw new InvalidOperationException("Kullanıcı bilgileri eksik.");
            }

            result.AgentUserEmail = cfg.UserEmail;
            result.AgentUserName = cfg.UserFullName;
            result.AgentName = cfg.TenantIdentifier;

            // TenantId string -> Guid dönüşümü
            if (Guid.TryParse(cfg.TenantId, out var tenantGuid))
            {
                result.TenantId = tenantGuid;
            }
            else
            {
                // A TenantId that does not parse as a Guid stops the publish with an exception, so
                // no result is sent without a tenant.
                throw new InvalidOperationException("TenantId geçersiz.");
            }


            // Trailing slashes are trimmed from the base, so a base ending in one or more slashes
            // still joins the path with exactly one slash.
            string requestUrl = cfg.ApiBaseUrl.TrimEnd('/')
                                + "/api/v1/Messaging/publish-backup-result";

            int maxRetry = 5;
            int attempt = 1;

            while (attempt <= maxRetry)
            {
                try
                {
                    Console.WriteLine($"API gönderim denemesi #{attempt}");

                    var response = await _httpClient.PostAsJsonAsync(requestUrl, result);
                    // The response body is read and written out before the status is checked, so
                    // it is logged on success and on failure alike.
                    Console.WriteLine(await response.Content.ReadAsStringAsync());

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("BackupResult başarıyla gönderildi.");
                        return true;
                    }

                    Console.WriteLine($"Sunucu hata döndürdü: {response.StatusCode}");
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                    // Only network failures and timeouts or cancellations are caught and retried.
                    // Any other exception, such as a serialization error, leaves the method.
                    Console.WriteLine("HTTP hata: " + ex.Message);
                }

                if (attempt < maxRetry)
                {
                    // Waits grow as 2^attempt seconds: 2, 4, 8 and 16 after attempts 1 to 4. Five
                    // failing tries therefore spend about 30 seconds waiting, and no wait follows
                    // the last attempt.
                    var delay = TimeSpan.FromSeconds(Math.Pow(2, attempt));
                    Console.WriteLine($"Retry {delay.TotalSeconds} saniye sonra tekrar denenecek...");
                    await Task.Delay(delay);
                }

                attempt++;
            }

            Console.WriteLine("Tüm retry denemeleri başarısız oldu.");
            return false;
        }

        public async Task<bool> PublishThreatAsync(ThreatResultDto threat)
        {
            var cfg = _databaseService.GetSettings();

            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ApiBaseUrl))
            {
                throw new InvalidOperationException("API bağlantı ayarları bulunamadı.");
            }

            // For threats only the email is required, and no user name is copied onto the report.
            if (string.IsNullOrWhiteSpace(cfg.UserEmail))
            {
                throw new InvalidOperationException("Kullanıcı bilgileri eksik.");
            }

            threat.AgentUserEmail = cfg.UserEmail;
            threat.AgentName = cfg.TenantIdentifier;

            // A TenantId that does not parse leaves threat.TenantId as it came in, and the publish
            // continues.
            if (Guid.TryParse(cfg.TenantId, out var tenantGuid))
            {
                threat.TenantId = tenantGuid;
            }

            string requestUrl = cfg.ApiBaseUrl.TrimEnd('/')
                                + "/api/v1/Messaging/publish-threat-result";

            int maxRetry = 5;
            int attempt = 1;

            while (attempt <= maxRetry)
            {
                try
                {
                    Console.WriteLine($"🚨 KRİTİK: Güvenlik Tehdidi Gönderim Denemesi #{attempt}");

                    var response = await _httpClient.PostAsJsonAsync(requestUrl, threat);

                    // The body is read before the status check so it can appear in the failure
                    // line.
                    var responseContent = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("✅ Tehdit raporu SaaS'a başarıyla iletildi.");
                        return true;
                    }

                    Console.WriteLine($"⚠️ Tehdit gönderimi başarısız: {response.StatusCode} - {responseContent}");
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                    Console.WriteLine("❌ HTTP Bağlantı Hatası: " + ex.Message);
                }

                if (attempt < maxRetry)
                {
                    // Waits grow as 1.5^attempt seconds: 1.5, 2.25, 3.375 and about 5.06. That is
                    // roughly 12 seconds across five failing tries.
                    var delay = TimeSpan.FromSeconds(Math.Pow(1.5, attempt));
                    Console.WriteLine($"Retry {delay.TotalSeconds} saniye sonra tekrar denenecek...");
                    await Task.Delay(delay);
                }

                attempt++;
            }
            return false;
        }

        public async Task PublishMessageAsync(string message, string level = "Info")
        {
            await Task.CompletedTask;
        }
    }
}
