/*
 * Lazily lists the files under a path as descriptors with absolute path, root-relative path, size
 * and UTC write time; a path to a single file yields just that file.
 */
using System.Collections.Generic;
using System.IO;
using EvvaTix.SaaS.Backup.Agent.Core.Models;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using System.Threading;

namespace EvvaTix.SaaS.Backup.Brokers.FileSystem;

public class FileSystemProvider : IFileSystemProvider
{
    public IEnumerable<FileDescriptor> EnumerateFiles(string rootPath,CancellationToken token)
    {
        // Because this is an iterator, the check and all later work run on the first MoveNext, not
        // when the method is called. A single file's relative path is just its name.
        if(File.Exists(rootPath))
        {
            var file =new FileInfo(rootPath);

            yield return new FileDescriptor
            {
                AbsolutePath = file.FullName,
                RelativePath = file.Name,
                Length = file.Length,
                LastWriteTimeUtc=file.LastWriteTimeUtc
            };

            yield break;
        }
        var directory = new DirectoryInfo(rootPath);

        // Walks every subdirectory; a root that is neither a file nor an existing directory throws
        // DirectoryNotFoundException here.
        foreach(var file in directory.EnumerateFiles("*",SearchOption.AllDirectories))
        {
            token.ThrowIfCancellationRequested();
            // Files that are reparse points, such as symbolic links, are skipped.
            if(file.Attributes.HasFlag(FileAttributes.ReparsePoint))
                continue;

            // For root /data and file /data/a/b.txt this gives a/b.txt, using the platform's
            // separator.
            var relativePath = Path.GetRelativePath(rootPath,file.FullName);

            yield return new FileDescriptor
            {
                AbsolutePath = file.FullName,
                RelativePath = relativePath,
                Length = file.Length,
                LastWriteTimeUtc =file.LastWriteTimeUtc
            };
        }
    }

}
