/*
 * Carries the inputs for one file backup: a root path, the job context, tenant and device
 * identifiers, and a backup type string. The properties are initialized with default! so the
 * compiler accepts them as non-nullable, but they stay null until assigned, so whoever builds the
 * object must set every one.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace EvvaTix.SaaS.Backup.Agent.UI.Services;

public class FileBackupPayload
{
    public string RootPath { get; set; }= default!;
    public BackupJobContext Context { get; set; } = default!;
    public string TenantId { get; set; }= default!;
    public string DeviceId { get; set; }= default!;
    public string BackupType { get; set; }= default!;
}
