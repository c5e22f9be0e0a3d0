/*
 * Checks at startup whether the server still accepts this agent, using the stored token against
 * the device status endpoint, and turns a refusal into a SecurityException with a code. It returns
 * quietly in three cases: no token is stored, the call fails with a status other than 401 or 403,
 * or the body deserializes to null. The flags are checked in a fixed order: revoked, then not
 * authorized, then forced upgrade. A response with several flags set raises only the first. A
 * security message that comes with no blocking flag is only written to the console.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

public class AgentStartupSecurityService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly DatabaseService _database;

    public AgentStartupSecurityService(
        IHttpClientFactory httpClientFactory,
        DatabaseService database)
    {
        _httpClientFactory = httpClientFactory;
        _database = database;
    }

    public async Task CheckAsync()
    {
        // Settings are read again on every call, so a token saved after login is used by the next
        // check without a restart.
        var settings = _database.GetSettings();

        // Token yoksa henüz login yapılmamış demektir
        if (string.IsNullOrWhiteSpace(settings.AgentToken))
            return;

        // --- CLIENT PULL ---
        var client = _httpClientFactory.CreateClient();
        // The client comes from the factory for this call only, so the bearer header is not shared
        // with other clients created by the same factory.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.AgentToken);

        // Token'ı sadece Status endpoint'ini çağırmak için kullanıyoruz (Background Job'dan bağımsız)
        var statusResponse = await client.GetAsync($"{settings.ApiBaseUrl}/api/devices/status/{settings.DeviceId}");

        // Only 401 and 403 are fatal; any other non-success code returns as if the check passed.
        // Exceptions thrown by GetAsync itself, such as network failures, are not caught here and
        // reach the caller.
        if (!statusResponse.IsSuccessStatusCode)
        {
            // Token süresi dolmuş veya cihaz API tarafında silinmiş.
            if (statusResponse.StatusCode == System.Net.HttpStatusCode.Forbidden || statusResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new SecurityException(
                    "SEC-AGENT_REVOKED",
                    "Bu cihaz platform tarafından devre dışı bırakılmıştır.");
            }
            // Diğer ağ hataları durumunda lokal kurallar devreye girer (Offline toleransı)
            return;
        }

        // A body that is not valid JSON for AgentStatusResponse makes this call throw, and that
        // exception is not caught here.
        var response = await statusResponse.Content
            .ReadFromJsonAsync<AgentStatusResponse>();

        if (response == null)
            return;

        if (response.IsRevoked)
        {
            throw new SecurityException(
                "SEC-AGENT_REVOKED",
                response.Reason ?? "Bu cihaz platform tarafından iptal edilmiştir.");
        }

        // Platform izin vermezse SEC-AGENT-UNAUTHORİZIED
        if (!response.IsAuthorized)
        {
            // SecurityMessage is used both as this exception's text and, when no flag blocks, as
            // the console notice below.
            throw new SecurityException(
                "SEC-AGENT-UNAUTHORİZIED",
                response.SecurityMessage ?? "Bu cihazın platform erişim yetkisi bulunmuyor.");
        }

        // Forced upgrade is reached only after the revoked and authorization checks have both
        // passed.
        if (response.ForceUpgrade)
        {
            throw new SecurityException(
                "SEC-AGENT-UPGARDE-REQUIRED",
                "Agent sürümü artık desteklenmiyor. Güncelleme zorunlu.");
        }

        // UI bildirimi burada ayrıca gösterilebilir
        if (!string.IsNullOrWhiteSpace(response.SecurityMessage))
        {
            Console.WriteLine($"Security notice: {response.SecurityMessage}");
        }
    }
}
