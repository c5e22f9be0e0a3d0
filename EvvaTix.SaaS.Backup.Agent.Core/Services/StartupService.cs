/*
 * Adds the running executable to the current user's Windows Run key, so it starts at logon,
 * optionally with a delay argument. It can also remove that entry. Registry errors are swallowed,
 * so the caller gets no signal when the change fails.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public static class StartupService
    {
        private const string AppName = "EvvaTixBackupAgent";
        private const string RunRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static void SetStartup(bool enable, int delaySeconds = 0)
        {
            var currentProcess = Process.GetCurrentProcess();
            var executablePath = currentProcess.MainModule!.FileName!;

            // The path is quoted so that spaces in it stay one argument. With a delay of 30 the
            // value becomes the quoted path followed by --delay 30. A delay of zero or below adds
            // no argument.
            var command = delaySeconds > 0
                ? $"\"{executablePath}\" --delay {delaySeconds}"
                : $"\"{executablePath}\"";

            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunRegistryPath, true);
                // If the Run key cannot be opened, nothing is changed.
                if (key == null) return;

                if (enable)
                {
                    key.SetValue(AppName, command);
                }
                else
                {
                    // The value is checked first because DeleteValue throws when the name is
                    // absent.
                    if (key.GetValue(AppName) != null)
                        key.DeleteValue(AppName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
