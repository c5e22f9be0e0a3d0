/*
 * Records the agent's heartbeat locally by stamping the current UTC time into the stored settings.
 */
using System.Net.Http.Json;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class AgentHeartbeatService
{
    private readonly HttpClient _http;
    private readonly IAgentIdentityService _identity;
    private readonly DatabaseService _databaseService;

    public AgentHeartbeatService(HttpClient http, IAgentIdentityService identity, DatabaseService databaseService)
    {
        _http = http;
        _identity = identity;
        _databaseService = databaseService;
    }
    
    public void SendLocalHeartbeat()
    {
        // Any failure reading or saving the settings is swallowed, so a missed heartbeat never
        // reaches the caller.
        try
        {
            var settings = _databaseService.GetSettings();
            settings.LastHeartbeat = DateTime.UtcNow;
            _databaseService.UpdateSettings(settings);
        }
        catch { }
    }
}
