/*
 * Shows the jobs that are currently running and lets each one be stopped. The list is rebuilt from
 * the query service on construction, on the refresh command, and once a second while live
 * monitoring is on and the view is active. Activate and setting IsLiveMonitoring to true start
 * that timer, while Deactivate and setting it to false dispose it. Each item holds the coordinator
 * so that its own stop command can cancel its job by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System.Reactive.Linq;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class ActiveJobsViewModel : ViewModelBase
{
    private readonly JobStateQueryService _query;
    private readonly JobExecutionCoordinator _coordinator;

    private IDisposable? _timer;
    
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ObservableCollection<ActiveJobItem> ActiveJobs { get; } =
        new ObservableCollection<ActiveJobItem>();

    /// <summary>
    /// Starts as true, so the first Activate starts polling without any user action.
    /// </summary>
    private bool _isLiveMonitoring = true;

    public bool IsLiveMonitoring
    {
        get => _isLiveMonitoring;
        set
        {
            this.RaiseAndSetIfChanged(ref _isLiveMonitoring, value);

            if (value)
                StartTimer();
            else
                StopTimer();
        }
    }

    public bool HasActiveJobs => ActiveJobs.Count > 0;

    public ActiveJobsViewModel(
        JobStateQueryService query,
        JobExecutionCoordinator coordinator)
    {
        _query = query;
        _coordinator = coordinator;
        RefreshCommand = ReactiveCommand.Create(Refresh);

        // HasActiveJobs is computed from the collection, so every add, remove or clear has to
        // raise its change for bindings to update.
        ActiveJobs.CollectionChanged += (_, _) =>
        {
            this.RaisePropertyChanged(nameof(HasActiveJobs));
        };

        Refresh();
    }

    public override void Activate()
    {
        if (IsLiveMonitoring)
            StartTimer();
    }

    public override void Deactivate()
    {
        StopTimer();
    }

    private void Refresh()
    {
        // A null result is treated as no running jobs. Each refresh clears the list and re-adds
        // every item, so items are replaced rather than updated in place.
        var runningList = _query.GetRunning() ?? new List<JobState>();
        ActiveJobs.Clear();

        foreach (var job in runningList)
        {
            ActiveJobs.Add(new ActiveJobItem(_coordinator)
            {
                JobId = job.JobId,
                JobName = ResolveJobName(job),
                Progress = job.Progress,
                CurrentStep = job.Message != null && job.Message.Contains("Resume") ? $"🔁 {job.Message}" : (job.Message ?? "")
            });
        }
    }

    private string ResolveJobName(JobState job)
    {
        // Only "database" and "file" get specific labels; any other type, including null, shows
        // "Job".
        if (job.JobType == "database") return "Database Job";
        if (job.JobType == "file") return "File Job";
        return "Job";
    }

    private void StartTimer()
    {
        // Disposes any earlier subscription first, so calling this from both Activate and the
        // IsLiveMonitoring setter does not stack two timers.
        _timer?.Dispose();

        _timer = Observable
            .Interval(TimeSpan.FromSeconds(1))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => Refresh());
    }

    private void StopTimer()
    {
        _timer?.Dispose();
    }
}

/// <summary>
/// One row of the active-jobs list. Progress and CurrentStep raise change notifications, while
/// JobName and JobId are plain properties set once at creation.
/// </summary>
public class ActiveJobItem : ReactiveObject
{
    private readonly JobExecutionCoordinator _coordinator;
    
    public string JobName { get; set; } = "";
    public Guid JobId { get; set; }

    private int _progress;
    public int Progress
    {
        get => _progress;
        set => this.RaiseAndSetIfChanged(ref _progress, value);
    }

    private string _currentStep = "";

    public string CurrentStep
    {
        get => _currentStep;
        set => this.RaiseAndSetIfChanged(ref _currentStep, value);
    }
    
    public ReactiveCommand<Unit, Unit> StopCommand { get; }
    
    public ActiveJobItem(JobExecutionCoordinator coordinator)
    {
        _coordinator = coordinator;
        StopCommand = ReactiveCommand.Create(() =>
        {
            // JobId is read when the command runs, not when it is created, so it uses the id
            // assigned after construction in the object initializer.
            _coordinator.Cancel(JobId);
        });
    }
}
