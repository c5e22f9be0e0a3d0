/*
 * Mutable live view of one in-process job: name, step, current item, percentage progress, status,
 * UTC start and last-update times, and any error message.
 */
using EvvaTix.SaaS.Backup.Shared.Enums;
using System;

namespace EvvaTix.SaaS.Backup.Agent.Core.Runtime
{
    public class RuntimeJobState
    {
        public Guid JobId { get; set; }
        public string JobName { get; set; } = null!;

        public string CurrentStep { get; set; } = null!;
        public double Progress { get; set; }

        public string? CurrentItem { get; set; }

        public BackupJobStatus Status { get; set; }

        public DateTime StartedAt { get; set; }
        public DateTime LastUpdate { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
