/*
 * Declares cancellable enumeration of FileDescriptor entries under a root path.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IFileSystemProvider
{
    IEnumerable<FileDescriptor> EnumerateFiles(string rootPath, CancellationToken token);
}
