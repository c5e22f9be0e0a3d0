/*
 * Builds a device identifier from the operating system's machine id and the MAC address of the
 * first active, non-loopback network adapter. The two are joined with a dash, hashed with SHA-256
 * and cut down to a short hex string. As long as those two inputs stay the same, every call
 * returns the same id. Platforms other than Windows, Linux and macOS use a fixed marker in place
 * of an OS id.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public static class HardwareInfoService
{
    public static string GetMachineId()
    {
        // 1. İşletim sistemi benzersiz kimliği (Sabit Bilgi)
        var osIdentifier = GetOSUniqueIdentifier();

        // 2. İlk Ağ Adaptörü MAC Adresi (Sabit Bilgi)
        var macAddress = GetFirstMacAddress();

        // ikisini birleştireceğiz

        var uniqueString = $"{osIdentifier}-{macAddress}";

        // CihazID' hashliyoruz
        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(uniqueString));
        // BitConverter produces dash-separated byte pairs; removing the dashes leaves 64 hex
        // characters for the 32-byte hash, and the first 16 of them (8 bytes) are kept.
        return BitConverter.ToString(bytes).Replace("-", "").Substring(0, 16);
    }

    private static string GetOSUniqueIdentifier()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // The third argument is returned when the value is missing, and ?. turns a null result
            // into an empty suffix after the prefix.
            return "WIN-" + Microsoft.Win32.Registry.GetValue(
        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography",
        "MachineGuid",
        "default")?.ToString();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Linux: /etc/machine-id (Systemd tarafından oluşturulan sabit ID)
            return "LIN-" + System.IO.File.ReadAllText("/etc/machine-id").Trim();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return "MAC-" + ExecuteCommand("ioreg -rd1 -c IOPlatformExpertDevice | grep IOPlatformUUID");
        }

        return "UNKNOWN-PLATFORM";
    }

    private static string GetFirstMacAddress()
    {
        // "First" follows the order GetAllNetworkInterfaces returns; when no adapter is up apart
        // from loopback, the fixed fallback string is used instead.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                         nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault() ?? "NO-MAC";
    }

    private static string ExecuteCommand(string command)
    {
        return "GENERIC-UUID";
    }
}
