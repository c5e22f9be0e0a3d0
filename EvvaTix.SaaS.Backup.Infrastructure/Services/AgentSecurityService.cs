/*
 * Asks the SaaS API whether this device has been revoked. If it has, the service logs the reason,
 * deletes the stored agent credentials and ends the process with exit code 10. A null status
 * response is treated as not revoked.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Shared.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace EvvaTix.SaaS.Backup.Infrastructure.Services
{
    public class AgentSecurityService : IAgentSecurityService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AgentCredentialStore _credentialStore;

        public AgentSecurityService(
            IHttpClientFactory httpClientFactory,
            AgentCredentialStore credentialStore)
        {
            _httpClientFactory = httpClientFactory;
            _credentialStore = credentialStore;
        }

        public async Task CheckDeviceStatusAsync(CancellationToken ct)
        {
            // Uses the named "saas" client, so the base address and headers come from that
            // client's registration. The relative status path resolves against that base address.
            var client = _httpClientFactory.CreateClient("saas");

            var response = await client.GetFromJsonAsync<AgentStatusResponse>(
                "api/agent/status", ct);

            if (response == null)
                return;

            if (response.IsRevoked)
            {
                await HandleRevokeAsync(response.Reason);
            }
        }

        private async Task HandleRevokeAsync(string reason)
        {
            Console.WriteLine($"DEVICE REVOKED: {reason}");

            // TOKEN SİL
            await _credentialStore.DeleteCredentialsAsync();

            Environment.Exit(10);
        }
    }
}
