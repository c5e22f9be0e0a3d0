using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System.Diagnostics;

namespace EvvaTix.SaaS.Backup.Infrastructure.SystemTools;

public class ProcessRunner : IProcessRunner
{
    /// <summary>
    /// Runs a process and throws on timeout or on a non-zero exit code, with stderr as the message.
    /// </summary>
    public async Task RunAsync(
    string fileName,
    string arguments,
    TimeSpan timeout,
    CancellationToken token)
    {
        var psi = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,

            RedirectStandardOutput = true,
            RedirectStandardError = true,

            UseShellExecute = false,
            CreateNoWindow = true
        };

        var process = new Process { StartInfo = psi };

        try
        {
            process.Start();

            // ✅ STREAM CONSUMPTION (DEADLOCK FIX)
            var stdoutTask = process.StandardOutput.ReadToEndAsync();
            var stderrTask = process.StandardError.ReadToEndAsync();

            // Both tasks share the token, so a cancellation ends whichever completes first.
            var waitTask = process.WaitForExitAsync(token);
            var delayTask = Task.Delay(timeout, token);

            var completedTask = await Task.WhenAny(waitTask, delayTask);

            // On timeout or cancellation the whole process tree is killed, so tool children do not
            // outlive the run.
            if (completedTask == delayTask || token.IsCancellationRequested)
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill(entireProcessTree: true);
                }
                catch
                {
                    // prevent crash
                }

                token.ThrowIfCancellationRequested();
                throw new TimeoutException($"Process timeout.");
            }

            await waitTask;

            // ✅ output okunduğundan emin ol
            await stdoutTask;
            var stderr = await stderrTask;

            // Stdout is drained but discarded; only stderr is kept for the error.
            if (process.ExitCode != 0)
            {
                throw new Exception(stderr);
            }
        }
        finally
        {
            process?.Dispose();
        }
    }
}
