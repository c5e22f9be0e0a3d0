/*
 * Finds the executable path for an external command-line tool. An override path is returned once
 * the file is confirmed to exist. Otherwise the operating system's lookup command is run and its
 * first answer is taken.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EvvaTix.SaaS.Backup.Infrastructure.SystemTools;

public class ExternalToolResolver
    : IExternalToolResolver
{
    public string Resolve(string toolName, string overridePath = null)
    {
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            if (!File.Exists(overridePath))
                throw new InvalidOperationException($"Belirtilen tool yolu bulunamadı: {overridePath}");

            return overridePath;
        }

        // On Windows "where" is used, and elsewhere "which". Both print matching paths one per
        // line and exit non-zero when nothing is found.
        var resolver = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? "where"
            : "which";

        var psi = new ProcessStartInfo()
        {
            FileName = resolver,
            Arguments = toolName,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process
        {
            StartInfo = psi
        };

        process.Start();

        // Standard output is read to the end before waiting for exit, so the child cannot stall on
        // a full output pipe.
        var output = process.StandardOutput.ReadToEnd();

        process.WaitForExit();

        if (process.ExitCode != 0 || string.IsNullOrWhiteSpace(output))
        {
            throw new InvalidOperationException(
                $"Gerekli sistem aracı bulunamadı: '{toolName}'.");
        }

        // When several matches are printed, the first one is used. For example, two lines from
        // where give the path on the first line.
        return output
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .First();
    }
}
