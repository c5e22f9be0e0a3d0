/*
 * Reads and updates the device id and API key in the settings stored through DatabaseService,
 * loading the settings afresh on each call.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class ConfigurationService
{
    private readonly DatabaseService _dbService;

    public ConfigurationService(DatabaseService dbService)
    {
        _dbService = dbService;
    }

    public string GetDeviceId()
    {
        var settings = _dbService.GetSettings();
        if (string.IsNullOrWhiteSpace(settings.DeviceId))
        {
            // The id is generated on first use and saved, so later calls return the same id.
            settings.DeviceId = Guid.NewGuid().ToString();
            _dbService.SaveSettings(settings);
        }
        return settings.DeviceId;
    }

    public void SaveApiKey(string apiKey)
    {
        var settings = _dbService.GetSettings();
        // A value that does not parse as a GUID is ignored without error, and nothing is saved.
        if (Guid.TryParse(apiKey, out var parsed))
        {
            settings.ApiKey = parsed;
            _dbService.SaveSettings(settings);
        }
    }

    public string GetApiKey()
    {
        return _dbService.GetSettings().ApiKey.ToString();
    }
}
