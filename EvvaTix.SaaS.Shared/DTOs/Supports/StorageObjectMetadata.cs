/*
 * Holds optional identifiers for a stored object, with init-only properties that stay fixed after
 * construction.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Supports;

public sealed class StorageObjectMetadata
{
    public string? ETag { get; init; }
    public string? VersionId { get; init; }
    public string? ChecksumSha256 { get; init; }
}
