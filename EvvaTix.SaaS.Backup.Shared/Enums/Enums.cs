/*
 * Enumerations shared by the agent and its reports. Many members carry Display attributes with
 * Turkish labels for the screens. None gives explicit values, so members are numbered from zero in
 * declaration order. In BackupJobStatus, for example, Pending is 0 and Completed is 4, so
 * inserting or reordering members shifts every number after that point.
 */
using System.ComponentModel.DataAnnotations;

namespace EvvaTix.SaaS.Backup.Shared.Enums;

/// <summary>
/// Run state of a backup job. Completed is the single finished-well state; the screens show the
/// Display names.
/// </summary>
public enum BackupJobStatus
{
    [Display(Name = "Bekliyor")] Pending,
    [Display(Name = "Çalışıyor")] Running,
    [Display(Name = "Devam Ediyor")] InProgress,
    [Display(Name = "Yükleniyor")] Uploading,
    [Display(Name = "Başarılı")] Completed,
    [Display(Name = "Uyarı")] Warning,
    [Display(Name = "Hata")] Error,
    [Display(Name = "Hatalı")] Failed,
    [Display(Name = "Durduruldu")] Stopped,
    [Display(Name = "Dikkat Gerekiyor")] AttentionRequired
}

/// <summary>
/// Has no Display names, so any label shown for it is the member name.
/// </summary>
public enum ThreatLevel { Safe, Warning, Dangerous }

/// <summary>
/// Has a single member, so its only value is Full at 0.
/// </summary>
public enum BackupKind { Full }

public enum BackupTargetType
{
    [Display(Name = "Yerel Disk")] Local,
    [Display(Name = "Ağ Klasörü")] Network,
    [Display(Name = "Bulut")] Cloud
}

public enum BackupStrategy
{
    [Display(Name = "Tam Yedek")] Full,
    [Display(Name = "Fark Yedeği")] Differential,
    [Display(Name = "İşlem Günlüğü")] Log
}

public enum ScheduleType
{
    [Display(Name = "Saatlik")] Hourly,
    [Display(Name = "Günlük")] Daily,
    [Display(Name = "Haftalık")] Weekly,
    [Display(Name = "Aylık")] Monthly
}

public enum DatabaseType
{
    [Display(Name = "Microsoft SQL Server")] SqlServer,
    [Display(Name = "PostgreSQL")] PostgreSql,
    [Display(Name = "MySQL")] MySql,
    [Display(Name = "Oracle")] Oracle,
    [Display(Name = "Firebird")] Firebird,
    [Display(Name = "IBM DB2")] Db2
}

/// <summary>
/// Has no Display names; Prompt is the last member, at 3.
/// </summary>
public enum FileConflictStrategy { Overwrite, Skip, Rename, Prompt }

/// <summary>
/// Has no members for unchanged or conflicting files.
/// </summary>
public enum DiffType { New, Modified, Deleted }

public enum AgentStatus
{
    [Display(Name = "Sağlıklı")] Healthy,
    [Display(Name = "Yedekleniyor")] Backing,
    [Display(Name = "Duraklatıldı")] Paused,
    [Display(Name = "Hata")] Error
}
