/*
 * Declares turning a target path into the path to use under a FileConflictStrategy.
 */
using EvvaTix.SaaS.Backup.Shared.Enums;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IFileConflictResolver
{
    string ResolvePath(string targetPath, FileConflictStrategy strategy);
}
