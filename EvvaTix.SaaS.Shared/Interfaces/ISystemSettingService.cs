/*
 * Declares asynchronous reading and writing of string settings by single key, by a dictionary
 * batch within a group, or mapped to and from a class type T by group name.
 */
namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ISystemSettingService
{
    Task<string> GetSettingValueAsync(string key, string defaultValue = "");
    Task UpdateSettingAsync(string key, string value);
    Task UpdateSettingsFromDtoAsync<T>(T dto, string groupName) where T : class;
    Task BulkUpdateSettingsAsync(Dictionary<string, string> settings, string group);
    /// <summary>
    /// The new() constraint requires T to have a parameterless constructor.
    /// </summary>
    Task<T> GetSettingsDtoAsync<T>(string groupName) where T : class, new();
}
