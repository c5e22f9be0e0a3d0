/*
 * Backs a dialog that shows a threat scan summary, listing ransomware files before suspicious
 * ones. Two inputs decide the header text, color and icon and which buttons appear: whether any
 * ransomware was found and whether the dialog was opened in forced mode. Confirm and Cancel only
 * emit true or false. Print saves a PDF from IPdfService to a location the user picks and then
 * opens it with the system's default handler. Email sends the same PDF, with the file lists and
 * user details, through INotificationPublisher. Exceptions in either report action are shown in an
 * error dialog instead of being thrown.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using System.Reactive;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using System;
using System.Collections.Generic;
using Avalonia.Controls.ApplicationLifetimes;
using System.IO;
using System.Threading.Tasks;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Services;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class ThreatViewModel : ViewModelBase
{
    /// <summary>
    /// Built once in the constructor, with no change notification. Later changes to the summary are
    /// not reflected here.
    /// </summary>
    public List<ThreatItemDisplay> AllThreatItems { get; set; }

    private readonly ThreatSummary _summary;
    private readonly IPdfService _pdfService;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly DatabaseService _databaseService;
    /// <summary>
    /// Set only in the constructor. It changes the header text, the job title and which buttons
    /// show.
    /// </summary>
    private readonly bool _isForced; // Bakım modunda mı?

    public ThreatViewModel(
        ThreatSummary summary,
        IPdfService pdfService,
        INotificationPublisher notificationPublisher,
        DatabaseService databaseService,
        bool isForced)
    {
        _summary = summary;
        _pdfService = pdfService;
        _notificationPublisher = notificationPublisher;
        _databaseService = databaseService;

        // Copies taken once. HeaderJobTitle counts from the summary's own lists, while the email
        // DTO counts from these copies.
        RansomwareFiles = new ObservableCollection<string>(summary.RansomwareFiles);
        SuspiciousFiles = new ObservableCollection<string>(summary.SuspiciousFiles);

        PrintThreatReportCommand = ReactiveCommand.CreateFromTask(ExecutePrintReportAsync);
        EmailThreatReportCommand = ReactiveCommand.CreateFromTask(ExecuteEmailReportAsync);

        // Each command's only effect is to emit its fixed result; nothing in this class reacts to
        // it.
        ConfirmCommand = ReactiveCommand.Create<bool>(() => true); // Riski Al (Devam Et)
        CancelCommand = ReactiveCommand.Create<bool>(() => false); // İptal Et

        InitializeThreatList(summary);
        _isForced = isForced;
    }

    // --- HELPER: Listeyi UI Formatına Çevir ---
    private void InitializeThreatList(ThreatSummary summary)
    {
        var list = new List<ThreatItemDisplay>();

        // 1. Ransomware'ler
        foreach (var file in summary.RansomwareFiles)
        {
            list.Add(new ThreatItemDisplay
            {
                FilePath = file,
                Icon = "☣️",
                Color = "#D32F2F", // Red
                DetectionReason = "Dosya şifreleme imzası ve anormal entropi artışı tespit edildi."
            });
        }

        // 2. Şüpheliler
        foreach (var file in summary.SuspiciousFiles)
        {
            list.Add(new ThreatItemDisplay
            {
                FilePath = file,
                Icon = "⚠️",
                Color = "#FFA000", // Amber
                DetectionReason = "Beklenmedik değişim oranı. Dosya içeriği şüpheli görünüyor."
            });
        }

        AllThreatItems = list;
    }
    /// <summary>
    /// With ransomware, or in forced mode, only the close button shows; otherwise Confirm and
    /// Cancel show. ShowDecisionButtons and ShowOnlyCloseButton are always opposites.
    /// </summary>
    public bool ShowDecisionButtons => !IsCritical && !_isForced;
    public bool ShowOnlyCloseButton => IsCritical || _isForced;
    /// <summary>
    /// Ransomware takes priority over forced mode, and forced mode over the default title.
    /// </summary>
    public string HeaderTitle
    {
        get
        {
            if (IsCritical) return "Ransomware Engellendi!";
            if (_isForced) return "Güvenlik Bilgilendirmesi"; // Bakım modunda "Şüpheli" demiyoruz, sadece Bilgi
            return "Şüpheli Aktivite!";
        }
    }
    // --- UI BINDING ---
    public ObservableCollection<string> RansomwareFiles { get; }
    public ObservableCollection<string> SuspiciousFiles { get; }

    /// <summary>
    /// IsCritical follows the summary's HasRansomware flag, while HeaderJobTitle decides from the
    /// RansomwareFiles count.
    /// </summary>
    public bool IsCritical => _summary.HasRansomware;

    public string HeaderColor => IsCritical ? "#D32F2F" : "#FFA000"; // Kırmızı veya Amber
    public string HeaderIcon => IsCritical ? "☣️" : "⚠️";

    /// <summary>
    /// Unlike ShowDecisionButtons, this ignores forced mode.
    /// </summary>
    public bool ShowActionButtons => !IsCritical;
    // Örn: "❌ [KRİTİK] 12 Tehdit" veya "⚠️ [ŞÜPHELİ] 5 Dosya"
    public string HeaderJobTitle
    {
        get
        {
            var ransomCount = _summary.RansomwareFiles.Count;
            var suspiciousCount = _summary.SuspiciousFiles.Count;

            // Example: 3 ransomware and 2 suspicious files give "❌ [KRİTİK] 3 Tehdit (2 Şüpheli)".
            // Zero ransomware and 5 suspicious give "⚠️ [ŞÜPHELİ] 5 Dosya", or "⚠️ [ENGEL] 5
            // Dosya" in forced mode. With none of either, the safe text is returned.
            if (ransomCount > 0)
            {
                // Ransomware varsa öncelikli göster
                var suffix = suspiciousCount > 0 ? $" ({suspiciousCount} Şüpheli)" : "";
                return $"❌ [KRİTİK] {ransomCount} Tehdit{suffix}";
            }
            else if (suspiciousCount > 0)
            {
                // Sadece şüpheli varsa
                var status = _isForced ? "⚠️ [ENGEL]" : "⚠️ [ŞÜPHELİ]";
                return $"{status} {suspiciousCount} Dosya";
            }

            return "🛡️ Sistem Güvende";
        }
    }
    // --- COMMANDS ---
    public ReactiveCommand<Unit, Unit> PrintThreatReportCommand { get; }
    public ReactiveCommand<Unit, Unit> EmailThreatReportCommand { get; }

    // bool (IsAccepted) dönüyoruz
    public ReactiveCommand<Unit, bool> ConfirmCommand { get; }
    public ReactiveCommand<Unit, bool> CancelCommand { get; }

    // --- İŞLEMLER ---

    private async Task ExecutePrintReportAsync()
    {
        try
        {
            // Returns silently when the app is not running under a classic desktop lifetime.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                return;

            // The last window in the list owns the save picker. An empty list makes the index
            // throw, and the catch below shows that as an error.
            var ownerWindow = desktop.Windows[^1];
            if (ownerWindow == null) return;

            var storageProvider = ownerWindow.StorageProvider;

            // Dosya kaydetme diyaloğunu aç
            var file = await storageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Güvenlik Tehdit Raporunu Kaydet",
                SuggestedFileName = $"Tehdit_Raporu_{DateTime.Now:yyyyMMdd_HHmm}.pdf",
                FileTypeChoices = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } }
                }
            });

            // A null file means the picker was cancelled. The PDF is generated only after a target
            // has been chosen.
            if (file is not null)
            {
                // PDF byte olarak oluştur
                var pdfBytes = _pdfService.GenerateThreatReport(_summary);

                // 1. Dosyayı seçilen yere kaydet
                await using (var stream = await file.OpenWriteAsync())
                {
                    await stream.WriteAsync(pdfBytes);
                }

                // 2. Kaydedilen dosyayı otomatik aç
                var filePath = file.Path.LocalPath; // Avalonia'nın verdiği tam yol
                // The saved file is opened through shell execute only when its path exists as a
                // local file.
                if (File.Exists(filePath))
                {
                    using (var process = new System.Diagnostics.Process())
                    {
                        // UseShellExecute = true, dosyayı "Notepad" ile açmak yerine
                        // işletim sisteminin o uzantı için atadığı programla (PDF Reader) açar.
                        process.StartInfo = new System.Diagnostics.ProcessStartInfo(filePath)
                        {
                            UseShellExecute = true
                        };
                        // Disposing the Process object releases its handle; it does not close the
                        // viewer that was started.
                        process.Start();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // DialogService has no fields, so a new instance behaves the same as any other.
            await new DialogService().ShowErrorAsync("Rapor Kaydedilemedi", ex.Message);
        }
    }

    private async Task ExecuteEmailReportAsync()
    {
        try
        {
            // Settings supply the user's name and email that go into the report.
            var settings = _databaseService.GetSettings();
            var pdfBytes = _pdfService.GenerateThreatReport(_summary);

            // A null or empty PDF is turned into an exception so that it reaches the error dialog.
            if (pdfBytes == null || pdfBytes.Length == 0)
                throw new Exception("PDF raporu oluşturulamadı.");

            // Example: a critical summary with job name X sent at 14:05 gets the JobName "❌
            // [14:05] X".
            var result = new ThreatResultDto
            {
                AgentName = System.Environment.MachineName,
                AgentUserName = settings.UserFullName,
                AgentUserEmail = settings.UserEmail,
                JobName = $"{(IsCritical ? "❌" : "⚠️")} [{DateTime.Now:HH:mm}] {_summary.JobName}",
                IsCritical = IsCritical,
                RansomwareFileCount = RansomwareFiles.Count,
                SuspiciousFileCount = SuspiciousFiles.Count,
                RansomwareFiles = _summary.RansomwareFiles,
                SuspiciousFiles = _summary.SuspiciousFiles,
                PdfContent = pdfBytes
            };

            var publishResult = await _notificationPublisher.PublishThreatAsync(result);

            // A false publish result is only written to the console; the user sees a dialog only
            // for thrown exceptions.
            if (!publishResult)
            {
                Console.WriteLine("Backup result API gönderimi başarısız.");
            }
        }
        catch (Exception ex)
        {
            await new DialogService().ShowErrorAsync("Rapor Gönderilemedi", ex.Message);
        }
    }
}
