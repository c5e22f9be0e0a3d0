/*
 * Region input record whose IsActive defaults to true when omitted.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Settings;

public record RegionDto(
    string Name, 
    string Code, 
    Guid DefaultStorageServerId, 
    bool IsActive = true);
