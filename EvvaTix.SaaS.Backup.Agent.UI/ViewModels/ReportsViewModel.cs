/*
 * Shows backup versions as report rows that can be filtered and exported. LoadReports pulls every
 * version from BackupQueryService, sorts them newest first and keeps the full list in _allReports.
 * ApplyFilters then rebuilds the bound Reports collection from that list, using the search text,
 * status and date-range selections. It runs after each load and, throttled, after any of those
 * three properties changes. ExportToExcel writes whatever Reports currently holds to an .xlsx file
 * the user picks.
 */
#nullable disable
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using ClosedXML.Excel;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.IO;
using EvvaTix.SaaS.Backup.Agent.UI.Services;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels
{
    public class ReportsViewModel : ViewModelBase
    {
        private readonly BackupQueryService _queryService;

        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public string SelectedStatusFilter
        {
            get => _selectedStatusFilter;
            set => this.RaiseAndSetIfChanged(ref _selectedStatusFilter, value);
        }

        public string SelectedDateRange
        {
            get => _selectedDateRange;
            set => this.RaiseAndSetIfChanged(ref _selectedDateRange, value);
        }


        public List<string> StatusList { get; }
        
        public ReactiveCommand<Unit, Unit> ExportCommand { get; }
        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

        /// <summary>
        /// Unfiltered cache refilled only by LoadReports; filters always start from this list, so
        /// narrowing and widening a filter never needs a reload.
        /// </summary>
        private List<BackupReportItem> _allReports = new();
        public ObservableCollection<BackupReportItem> Reports { get; } = new();

        /// <summary>
        /// The row picked in the list.
        /// </summary>
        public BackupReportItem SelectedReport { get; set; }

        private string _searchText = string.Empty;
        /// <summary>
        /// "Hepsi" is the sentinel ApplyFilters treats as no filter, and it matches the entry
        /// prepended to StatusList and the first entry of DateRanges.
        /// </summary>
        private string _selectedStatusFilter = "Hepsi";
        private string _selectedDateRange = "Hepsi";
        /// <summary>
        /// Each entry after the first must equal a label in the ApplyFilters switch; any other
        /// value yields DateTime.MinValue and keeps every row.
        /// </summary>
        public List<string> DateRanges { get; } = new() { "Hepsi", "Son 24 Saat", "Son 7 Gün", "Son 30 Gün" };

        public ReportsViewModel(BackupQueryService queryService)
        {
            _queryService = queryService;

            // Uses the same GetEnumDisplayName as LoadReports, so a chosen entry compares equal to
            // the Status strings stored on rows.
            StatusList = Enum.GetValues(typeof(BackupJobStatus))
                             .Cast<BackupJobStatus>()
                             .Select(e => GetEnumDisplayName(e))
                             .Prepend("Hepsi")
                             .ToList();

            // Refresh re-queries the service and re-applies the current filters.
            RefreshCommand = ReactiveCommand.Create(LoadReports);
            
            ExportCommand = ReactiveCommand.CreateFromTask(async () => 
            {
                await ExportToExcel();
            });

            // Invoke when parameters change with a tiny debounce for the search text
            this.WhenAnyValue(
                    x => x.SearchText,
                    x => x.SelectedStatusFilter,
                    x => x.SelectedDateRange)
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ApplyFilters());
                
            // Fills Reports at once. WhenAnyValue also emits its initial values, so ApplyFilters
            // runs again about 50 ms later with the same result.
            LoadReports();
        }

        private async System.Threading.Tasks.Task ExportToExcel()
        {
            try
            {
                // Only a classic desktop lifetime with a main window gives a storage provider;
                // otherwise export returns without any message.
                var topLevel = Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime
                    ? TopLevel.GetTopLevel(desktopLifetime.MainWindow)
                    : null;
                if (topLevel == null) return;
                
                var saveFile = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Excel Raporunu Kaydet",
                    SuggestedFileName = $"Yedekleme_Raporu_{DateTime.Now:yyyyMMdd_HHmm}.xlsx",
                    DefaultExtension = "xlsx",
                    FileTypeChoices = new[]
                    {
                        new FilePickerFileType("Excel Dosyası")
                        {
                            Patterns = new[] { "*.xlsx" }
                        }
                    }
                });
                
                // The picker returns null when the user cancels, and then nothing is written.
                if (saveFile != null)
                {
                    using var workbook = new XLWorkbook();
                    var ws = workbook.Worksheets.Add("Raporlar");
                    
                    // Header formatting
                    ws.Cell(1, 1).Value = "Tarih";
                    ws.Cell(1, 2).Value = "İş Adı";
                    ws.Cell(1, 3).Value = "Versiyon ID";
                    ws.Cell(1, 4).Value = "Boyut";
                    ws.Cell(1, 5).Value = "Durum";

                    var headerRange = ws.Range("A1:E1");
                    headerRange.Style.Font.Bold = true;
                    headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#27AE60");
                    headerRange.Style.Font.FontColor = XLColor.White;
                    
                    int row = 2;
                    // Iterates the filtered Reports rather than _allReports, so the file matches
                    // what is on screen.
                    foreach (var item in this.Reports)
                    {
                        // Writes the date as formatted text in local time, not as an Excel date
                        // value.
                        ws.Cell(row, 1).Value = item.CreatedAt.ToString("dd.MM.yyyy HH:mm:ss");
                        ws.Cell(row, 2).Value = item.JobName;
                        ws.Cell(row, 3).Value = item.VersionId.ToString();
                        ws.Cell(row, 4).Value = item.FormattedSize;
                        ws.Cell(row, 5).Value = item.Status;
                        row++;
                    }
                    
                    ws.Columns().AdjustToContents();
                    
                    // The file is opened only after the workbook is fully built, and the stream is
                    // disposed once SaveAs returns.
                    await using var stream = await saveFile.OpenWriteAsync();
                    workbook.SaveAs(stream);
                }
            }
            catch (Exception ex)
            {
                // Picker, build and write errors all end here, so ExportCommand completes normally
                // and the user sees the message.
                await new DialogService().ShowErrorAsync("Dışa Aktarma Hatası", ex.Message);
            }
        }

        private void LoadReports()
        {
            var versions = _queryService.GetBackupVersions();
            
            // Sorting uses the UTC timestamp, and the value is converted to local time only for
            // display and the date filter.
            _allReports = versions.OrderByDescending(x => x.CreatedAtUtc).Select(v => new BackupReportItem
            {
                VersionId = v.Id,
                JobId = v.JobId,
                CreatedAt = v.CreatedAtUtc.ToLocalTime(),
                Size = v.TotalOriginalSize,
                ChunkCount = v.TotalChunks,
                JobName = v.JobName,
                Status = GetEnumDisplayName(v.IsSuccessful ? BackupJobStatus.Completed : BackupJobStatus.Failed)
            }).ToList();
            
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            var filtered = _allReports.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Matches on job name or on the version id's string form, ignoring case.
                filtered = filtered.Where(x => 
                    x.JobName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) || 
                    x.VersionId.ToString().Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }

            if (SelectedStatusFilter != "Hepsi")
            {
                // Exact, case-sensitive comparison with the display name.
                filtered = filtered.Where(x => x.Status == SelectedStatusFilter);
            }

            if (SelectedDateRange != "Hepsi")
            {
                // The limit is relative to local now, matching the local CreatedAt. For example,
                // with "Son 7 Gün" a row created 6 days 23 hours ago is kept and one created 7
                // days 1 hour ago is dropped.
                DateTime limit = SelectedDateRange switch
                {
                    "Son 24 Saat" => DateTime.Now.AddDays(-1),
                    "Son 7 Gün" => DateTime.Now.AddDays(-7),
                    "Son 30 Gün" => DateTime.Now.AddDays(-30),
                    _ => DateTime.MinValue
                };
                
                filtered = filtered.Where(x => x.CreatedAt >= limit);
            }

            // Clear followed by per-item Add raises a reset and then one notification per row for
            // the bound view.
            Reports.Clear();
            foreach (var item in filtered) Reports.Add(item);
        }

        private string GetEnumDisplayName(BackupJobStatus status)
        {
            // Reflects the enum field by name and reads DisplayAttribute.Name. A member without
            // that attribute falls back to its plain name, e.g. "Failed".
            var field = status.GetType().GetMember(status.ToString()).FirstOrDefault();
            return field?.GetCustomAttribute<DisplayAttribute>()?.Name ?? status.ToString();
        }
    }
}
