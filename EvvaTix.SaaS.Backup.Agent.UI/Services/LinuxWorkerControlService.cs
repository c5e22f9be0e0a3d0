/*
 * Reports whether the systemd unit is running by executing "systemctl is-active" through /bin/bash
 * and comparing the trimmed output to "active". Any other output, such as "inactive" or "failed",
 * gives false. Bash reads all standard output before waiting for exit, and standard error is not
 * captured.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

public class LinuxWorkerControlService : IWorkerControlService
{
    private const string ServiceName = "chronobackup";

    public async Task<bool> IsRunningAsync()
    {
        var res = await Bash($"systemctl is-active {ServiceName}");
        return res.Trim() == "active";
    }

    private async Task<string> Bash(string cmd)
    {
        var psi = new ProcessStartInfo
        {
            FileName = "/bin/bash",
            Arguments = $"-c \"{cmd}\"",
            RedirectStandardOutput = true
        };

        using var p = Process.Start(psi);
        var output = await p!.StandardOutput.ReadToEndAsync();
        await p.WaitForExitAsync();
        return output;
    }
}
