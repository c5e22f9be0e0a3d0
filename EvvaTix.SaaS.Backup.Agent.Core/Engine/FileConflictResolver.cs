/*
 * Chooses the path to write a file to when a file already exists there, based on the requested
 * strategy.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Enums;
using System;
using System.IO;

namespace EvvaTix.SaaS.Backup.Agent.Core.Engine
{
    public class FileConflictResolver : IFileConflictResolver
    {
        public string ResolvePath(string targetPath, FileConflictStrategy strategy)
        {
            // Only an existing file counts as a conflict; with none, every strategy returns the
            // path unchanged.
            if (!File.Exists(targetPath))
            {
                return targetPath; // Çakışma yok
            }

            switch (strategy)
            {
                case FileConflictStrategy.Overwrite:
                    return targetPath;

                case FileConflictStrategy.Skip:
                    // Skip is signalled as an OperationCanceledException whose message is "SKIP",
                    // which sets it apart from other cancellations.
                    throw new OperationCanceledException("SKIP");

                case FileConflictStrategy.Rename:
                    return GenerateNewName(targetPath);

                case FileConflictStrategy.Prompt:
                    throw new Exception("Dosya mevcut: " + targetPath);

                default:
                    return targetPath;
            }
        }

        private string GenerateNewName(string originalPath)
        {
            var directory = Path.GetDirectoryName(originalPath);
            var fileName = Path.GetFileNameWithoutExtension(originalPath);
            var ext = Path.GetExtension(originalPath);

            int counter = 1;

            string newPath;

            do
            {
                // Counts up from 1 until a name is free: with "a.txt" and "a (1).txt" present,
                // "a.txt" becomes "a (2).txt".
                newPath = Path.Combine(directory, $"{fileName} ({counter}){ext}");
                counter++;
            }
            while (File.Exists(newPath));

            return newPath;
        }
    }
}
