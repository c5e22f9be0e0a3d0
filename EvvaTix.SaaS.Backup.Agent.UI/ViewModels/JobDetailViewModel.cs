/*
 * Shows one backup job's live state on a detail page. Load reads the job's current state from the
 * state query service and its name from the database service, and packs them into a fresh
 * JobDetailModel that the view binds. Load runs at construction, on every activation and after
 * each retry. The retry and cancel commands pass the job id to the retry service and to the
 * execution coordinator.
 */
using System;
using System.Reactive;
using ReactiveUI;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class JobDetailViewModel : ViewModelBase
{
    private readonly JobStateQueryService _stateQuery;
    private readonly JobRetryService _retryService;
    private readonly DatabaseService _db;
    private readonly JobExecutionCoordinator _coordinator;
    private readonly Guid _jobId;

    private JobDetailModel _detail = new();

    public JobDetailModel Detail
    {
        get => _detail;
        set
        {
            // Replacing Detail also changes CanRetry, so that change is raised by hand. The
            // RetryCommand gate, built with WhenAnyValue, depends on this notification to turn
            // itself on or off.
            this.RaiseAndSetIfChanged(ref _detail, value);
            this.RaisePropertyChanged(nameof(CanRetry));
        }
    }
    
    public bool IsRunning
    {
        // Compares against the label MapStatus returns for Running, so it is true only for a
        // Running state. It has no setter, so Load raises it after each refresh.
        get => Detail?.Status == "Çalışıyor";
    }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RetryCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }
    
    public bool CanRetry => Detail.Status == "Hatalı";

    public JobDetailViewModel(
        Guid jobId,
        JobStateQueryService stateQuery,
        DatabaseService db,
        JobExecutionCoordinator coordinator,
        JobRetryService retryService)
    {
        _jobId = jobId;
        _stateQuery = stateQuery;
        _db = db;
        _coordinator = coordinator;
       
        
        // The command is enabled only while CanRetry is true, which means the last Load mapped the
        // state to Failed. After the retry finishes, the page reloads so the gate follows the new
        // status.
        RetryCommand = ReactiveCommand.CreateFromTask(
       async () =>
       {
           // Tam retry pipeline
           await _retryService.RetryAsync(_jobId);

           // UI tekrar load edilsin
           Load();
       },
       this.WhenAnyValue(x => x.CanRetry));
        
        CancelCommand = ReactiveCommand.Create(() =>
        {
            _coordinator.Cancel(_jobId);
        });

        Load();
        _retryService = retryService;
    }

    public override void Activate()
    {
        Load();
    }

    private void Load()
    {
        var state = _stateQuery.Get(_jobId);

        var dbJob = _db.GetDatabaseJobById(_jobId);
        var docJob = _db.GetDocumentJobById(_jobId);

        // Database jobs are looked up first. A document job's name is used only when no database
        // job has this id, and the fallback text is used when neither exists.
        var jobName = dbJob?.JobName ?? docJob?.JobName ?? "Unknown Job";

        Detail = new JobDetailModel
        {
            JobId = _jobId,
            JobName = jobName,
            Status = MapStatus(state?.Status),
            Progress = state?.Progress ?? 0,
            Message = state?.Message ?? "",
            StartedAt = state?.StartedAtUtc,
            CompletedAt = state?.CompletedAtUtc,
            Error = state?.Error
        };
        
        this.RaisePropertyChanged(nameof(IsRunning));
    }

    private string ResolveJobType(Guid jobId)
    {
        if (_db.GetDatabaseJobById(jobId) != null) return "database";
        return "file";
    }

    private string MapStatus(BackupJobStatus? status)
    {
        // Maps three statuses to display labels, and null or any other status gets the unknown
        // label. CanRetry and IsRunning compare against these exact strings, so changing a label
        // here changes their results too.
        return status switch
        {
            BackupJobStatus.Running => "Çalışıyor",
            BackupJobStatus.Completed => "Başarılı",
            BackupJobStatus.Failed => "Hatalı",
            _ => "Bilinmiyor"
        };
    }
}
