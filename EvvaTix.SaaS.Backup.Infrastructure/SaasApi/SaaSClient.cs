/*
 * Calls the SaaS HTTP API, sending an agent key header, to ask whether a chunk hash is already
 * stored and how much tenant quota is left. The constructor sets up the injected HttpClient once
 * with the base address and the key.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.Options;
using System;
using System.Net;
using System.Net.Http.Json;


namespace EvvaTix.SaaS.Backup.Infrastructure.SaasApi
{
    public class SaaSClient
    {
        private readonly HttpClient _httpClient;
        private readonly SaaSClientOptions _options;

        public SaaSClient(HttpClient httpClient, IOptions<SaaSClientOptions> options)
        {
            _httpClient = httpClient;
            _options = options.Value;

            _httpClient.BaseAddress = new Uri(_options.ApiBaseUrl);

            // The header is added only when absent, so a client instance that has already been set
            // up does not get the key twice.
            if (!_httpClient.DefaultRequestHeaders.Contains("X-Agent-Key"))
            {
                _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-Agent-Key", _options.ApiKey.ToString());
            }
        }

        public async Task<bool> CheckIfChunkExistsAsync(string chunkHash)
        {
            var response = await _httpClient.GetAsync($"/api/v1/storage/check-hash/{chunkHash}");

            // HTTP 200 OK → Chunk zaten var
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                return true;

            // HTTP 404 Not Found → Chunk yok, yüklenmeli
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return false;

            // Any other status throws here if it is an error status. A different success code,
            // such as 204, falls through and is read as absent.
            response.EnsureSuccessStatusCode();
            return false;
        }

        public async Task<long> GetAvailableQuotaAsync()
        {
            var response = await _httpClient.GetFromJsonAsync<QuotaResponse>("/api/v1/tenant/quota");

            // A null body is reported as 0 available bytes.
            return response?.AvailableBytes ?? 0;
        }
    }

    public class QuotaResponse
    {
        public long AvailableBytes { get; set; }
    }
}
