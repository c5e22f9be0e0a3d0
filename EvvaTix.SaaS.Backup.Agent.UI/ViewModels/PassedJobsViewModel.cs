/*
 * Lists passed jobs for a report page. ScanForPassedJobs gathers active jobs, backup versions and
 * already stored passed jobs, lets the passed-job service pick the newly detected ones, and keeps
 * them newest-first in _allDetectedJobs. ApplyFilters then copies the subset that matches the
 * search text and job type into DisplayJobs, which the view binds. Saving stores the visible rows
 * and rescans, and the PDF command renders the visible rows and lets the user save and open the
 * file.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.UI.Services;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class PassedJobsViewModel : ViewModelBase
{
    private readonly IPassedJobService _passedJobService;
    private readonly BackupQueryService _queryService;
    private readonly DatabaseService _databaseService;

    /// <summary>
    /// Holds the full, unfiltered result of the last scan. DisplayJobs is refilled from this list
    /// by ApplyFilters rather than edited in place.
    /// </summary>
    private List<PassedJob> _allDetectedJobs = new();
    public ObservableCollection<PassedJob> DisplayJobs { get; } = new();

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    /// <summary>
    /// Choosing the first entry turns off type filtering in ApplyFilters. The other entries must
    /// match PassedJob.JobType text, ignoring case.
    /// </summary>
    public List<string> JobTypeFilters { get; } = new List<string> { "Hepsi", "Veritabanı", "Dosya" };
    private string _selectedJobType = "Hepsi";

    public ReactiveCommand<Unit, Unit> ScanCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveAllCommand { get; }
    public ReactiveCommand<PassedJob, Unit> ExecuteJobCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintPdfCommand { get; }

    public string SelectedJobType
    {
        get => _selectedJobType;
        set => this.RaiseAndSetIfChanged(ref _selectedJobType, value);
    }

    public PassedJobsViewModel(
        IPassedJobService passedJobService,
        BackupQueryService queryService,
        DatabaseService databaseService)
    {
        _passedJobService = passedJobService;
        _queryService = queryService;
        _databaseService = databaseService;

        ScanCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await ScanForPassedJobs();
        });

        SaveAllCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Saves only the rows left visible by the current filters, not the whole scan, and
            // does nothing when no row is visible. The rescan afterwards reloads the list from
            // storage.
            var currentToSave = DisplayJobs.ToList();
            if (currentToSave.Any())
            {
                await _passedJobService.SavePassedJobsAsync(currentToSave);
                await ScanForPassedJobs();
            }
        });

        ExecuteJobCommand = ReactiveCommand.CreateFromTask<PassedJob>(async (PassedJob job) => 
        {
        });

        // Enables the PDF command only while DisplayJobs holds at least one row, following its
        // Count change notifications.
        var canDownload = this.WhenAnyValue(
            x => x.DisplayJobs.Count,
            count => count > 0);
        
        PrintPdfCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await GeneratePdfReport();
        }, canDownload);

        // WhenAnyValue emits the current values on subscription and again on each change. The 50
        // ms throttle merges rapid typing into one ApplyFilters call. Throttle emits off the UI
        // thread, so ObserveOn moves the call back to the main scheduler.
        this.WhenAnyValue(
            x => x.SearchText,
            x => x.SelectedJobType
            )
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilters());

        // The first scan runs on the thread pool, so construction does not wait on the database
        // and query calls. Its results reach the UI through the main-thread step at the end of
        // ScanForPassedJobs.
        _ = Task.Run(async () => await ScanForPassedJobs());
    }

    private async Task ScanForPassedJobs()
    {
           var allJobs = _databaseService.GetAllActiveJobs();
          var allBackups = _queryService.GetBackupVersions();
                var allPassedJobs = _databaseService.GetPassedJobs();
          
    var result = _passedJobService.DetectNewPassedJobs(
    allJobs,
    allBackups,
    allPassedJobs);
        
        // Sorted by DetectedAt in descending order, so the most recently detected job comes first.
        _allDetectedJobs = result.OrderByDescending(x => x.DetectedAt).ToList();

        // DisplayJobs is bound to the view, so it is rebuilt only on the main scheduler, whether
        // the scan ran on the thread pool or from a command.
        await Observable.Start(() => ApplyFilters(), RxApp.MainThreadScheduler);
    }

    private void ApplyFilters()
    {
        var filtered = _allDetectedJobs.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // && binds tighter than ||, so a row matches when its non-null JobName contains the
            // text or its JobId string does. Both checks ignore case, so typing part of a GUID
            // finds the job.
            filtered = filtered.Where(x => 
                x.JobName != null && x.JobName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                x.JobId.ToString().Contains(SearchText, StringComparison.OrdinalIgnoreCase));
        }

        if (SelectedJobType != "Hepsi")
        {
            filtered = filtered.Where(x => x.JobType.Equals(SelectedJobType, StringComparison.OrdinalIgnoreCase));
        }

        DisplayJobs.Clear();
        foreach (var job in filtered)
        {
            DisplayJobs.Add(job);
        }
        
        this.RaisePropertyChanged(nameof(DisplayJobs));
    }

    private async Task GeneratePdfReport()
    {
        var itemsToPrint = DisplayJobs.ToList();

        // Uses the filtered rows, so the report matches what is on screen. An empty list or a null
        // PDF result opens no save dialog.
        if (!itemsToPrint.Any()) return;

        var pdfBytes = await _passedJobService.GeneratePdfReportAsync(itemsToPrint);
        if (pdfBytes != null)
        {
            await SavePdfToFileSystem(pdfBytes);
        }
    }

    private async Task SavePdfToFileSystem(byte[] pdfBytes)
    {
        try
        {
            // The last window of the desktop lifetime owns the file picker. Without a desktop
            // lifetime or a window, the method returns silently.
            var currentWindow = (Avalonia.Application.Current?.ApplicationLifetime 
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
                ?.Windows.LastOrDefault();

            if (currentWindow == null) return; 

            var topLevel = Avalonia.Controls.TopLevel.GetTopLevel(currentWindow);
            if (topLevel?.StorageProvider is null) return;

            var options = new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Atlanan İşler Raporunu Kaydet ve Aç",
                SuggestedFileName = $"Atlanan_Isler_{DateTime.Now:yyyyMMdd_HHmm}.pdf",
                FileTypeChoices = new[] 
                { 
                    new Avalonia.Platform.Storage.FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } } 
                }
            };

            // A cancelled picker returns null, and nothing is written.
            var file = await topLevel.StorageProvider.SaveFilePickerAsync(options);

            if (file is not null)
            {
                await using (var stream = await file.OpenWriteAsync())
                {
                    await stream.WriteAsync(pdfBytes);
                }
                
                // The picker's URI path is unescaped to a local file path before the existence
                // check and the shell launch. For example, %20 becomes a space.
                var filePath = Uri.UnescapeDataString(file.Path.LocalPath);

                if (System.IO.File.Exists(filePath))
                {
                    // UseShellExecute lets the operating system open the PDF with its default
                    // viewer.
                    using var process = new System.Diagnostics.Process
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = filePath,
                            UseShellExecute = true
                        }
                    };
                    process.Start();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in picking, writing or opening is shown in an error dialog instead of
            // leaving the command as an exception.
            await new DialogService().ShowErrorAsync("Rapor Kaydedilemedi", ex.Message);
        }
    }
}
