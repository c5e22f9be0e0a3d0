/*
 * Presents the outcome of a finished backup and offers three ways to share it, each built on a PDF
 * the PDF service makes from the same result object. Printing saves the PDF where the user chooses
 * and opens it with the system's default program. Email puts the bytes on the result and publishes
 * it under a status-prefixed name. WhatsApp writes the PDF into the configured dump folder, sends
 * a summary with that file to the user's phone, and deletes the file afterwards. The header
 * colour, icon and title all switch on whether any item failed, and every command reports an
 * exception through a newly created DialogService.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Controls.ApplicationLifetimes;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Enums;
using ReactiveUI;
using System.Diagnostics;
using EvvaTix.SaaS.Backup.Agent.UI.Services;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

public class BackupResultViewModel : ViewModelBase
{
    /// <summary>
    /// Shared by all three commands. The email command writes PdfContent and temporarily changes
    /// JobName on this object.
    /// </summary>
    private readonly BackupResultDto _result;
    private readonly IPdfService _pdfService;
    private readonly INotificationPublisher _notificationPublisher;
    private readonly INotificationService _notificationService;
    private readonly DatabaseService _databaseService;

    public BackupResultViewModel(
        BackupResultDto result,
        IPdfService pdfService,
        INotificationPublisher notificationPublisher,
        DatabaseService databaseService,
        INotificationService notificationService)
    {
        _result = result;
        _pdfService = pdfService;
        _notificationPublisher = notificationPublisher;
        _databaseService = databaseService;
        _notificationService = notificationService;
        // Copied once here, so the e-mail prefix applied to the result later never reaches the
        // displayed name or the file names.
        JobName = result.JobName;
        Items = new ObservableCollection<BackupItemDetailDto>(result.Items);

        PrintResultCommand = ReactiveCommand.CreateFromTask(ExecutePrintAsync);
        EmailResultCommand = ReactiveCommand.CreateFromTask(ExecuteEmailAsync);
        WhatsAppResultCommand = ReactiveCommand.CreateFromTask(ExecuteWhatsAppAsync);
    }

    /// <summary>
    /// The name the result came with, kept apart from the result, whose name the e-mail prefixes.
    /// </summary>
    public string JobName { get; }
    public int TotalItems => _result.TotalItems;
    public int SuccessCount => _result.SuccessCount;
    public int FailedCount => _result.FailedCount;
    public ObservableCollection<BackupItemDetailDto> Items { get; }

    /// <summary>
    /// True when at least one item failed, as with 2 failures out of 10. This single test drives
    /// the brush, the icon, the title and both message texts.
    /// </summary>
    public bool HasAnyError => FailedCount > 0;

    public IBrush HeaderBackground => HasAnyError
        ? Brush.Parse("#E53935")
        : Brush.Parse("#43A047");

    public string StatusIcon => HasAnyError ? "⚠️" : "✅";

    public string ResultTitle => HasAnyError ? $"{FailedCount} Dosyada Hata Oluştu!" : "Yedekleme Başarıyla Tamamlandı";

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PrintResultCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> EmailResultCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> WhatsAppResultCommand { get; }

    private async Task ExecutePrintAsync()
    {
        try
        {
            // Uses the last window of a desktop lifetime as the picker's owner. When the lifetime
            // is not a desktop one, the command ends without any message.
            var window = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows[^1];
            if (window == null) return;

            var provider = window.StorageProvider;
            
            var options = new FilePickerSaveOptions
            {
                Title = "Yedekleme Raporunu Kaydet ve Aç",
                SuggestedFileName = $"Rapor_{JobName}_{DateTime.Now:yyyyMMdd_HHmm}.pdf",
                FileTypeChoices = new[] { new FilePickerFileType("PDF") { Patterns = new[] { "*.pdf" } } }
            };

            var file = await provider.SaveFilePickerAsync(options);
            // A cancelled picker returns null, and in that case no PDF is generated at all.
            if (file != null)
            {
                byte[] pdfBytes = _pdfService.GenerateBackupReport(_result);
                await using (var stream = await file.OpenWriteAsync())
                {
                    await stream.WriteAsync(pdfBytes);
                }

                // Dosya yoluna göre dosyayı aç
                string? filePath = file.Path.LocalPath;
                // Opens the file only when the picked location maps to an existing local path.
                if (File.Exists(filePath))
                {
                    using var process = new Process();
                    // Shell execution hands the .pdf to whichever program the system associates
                    // with it.
                    process.StartInfo = new ProcessStartInfo(filePath)
                    {
                        UseShellExecute = true
                    };
                    process.Start();
                }
            }
        }
        catch (Exception ex)
        {
            await new DialogService().ShowErrorAsync("Rapor Kaydedilemedi", ex.Message);
        }
    }

    private async Task ExecuteEmailAsync()
    {
        try
        {
            var pdfBytes = _pdfService.GenerateBackupReport(_result);
            // Null or empty output is turned into an exception, so it reaches the error dialog
            // like any other failure.
            if (pdfBytes == null || pdfBytes.Length == 0)
                throw new Exception("PDF raporu oluşturulamadı.");

            // The PDF bytes stay on the result after the send.
            _result.PdfContent = pdfBytes;

            var status = HasAnyError ? "⚠️ [HATA] " : "✅ [OK] ";
            // The prefixed name goes to the publisher only: it is built from the kept JobName and
            // the result gets its own name back after the send.
            _result.JobName = status + " " + this.JobName;

            var success = await _notificationPublisher.PublishResultAsync(_result);
            _result.JobName = JobName;

            // A false result is only written to the console, and the user sees no dialog.
            if (!success)
            {
                Console.WriteLine("Backup result API gönderimi başarısız.");
            }
        }
        catch (Exception ex)
        {
            await new DialogService().ShowErrorAsync("Rapor Gönderilemedi", ex.Message);
        }
    }

    private async Task ExecuteWhatsAppAsync()
    {
        // Declared before the try so that finally can find the file to delete.
        string tempPath = null!;
        try
        {
            var pdfBytes = _pdfService.GenerateBackupReport(_result);
            var settings = _databaseService.GetSettings();
            
            string saveDir = settings.GlobalDatabaseDumpPath;
            // Includes seconds in the name, so two sends within the same minute write to different
            // files.
            tempPath = Path.Combine(saveDir, $"Rapor_{JobName}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            await File.WriteAllBytesAsync(tempPath, pdfBytes);

            string statusEmoji = HasAnyError ? "🔴" : "🟢";
            string statusText = HasAnyError ? "⚠️ KRİTİK HATA" : "✅ BAŞARIYLA TAMAMLANDI";
            
            string divider = "━━━━━━━━━━━━━━━━━━━━━";

            // The asterisks, underscores and backticks mark bold, italic and monospace text in
            // WhatsApp's message formatting.
            string message =
                $"🚀 *Chrono Backup System*\n{divider}\n" +
                $"📋 *GÖREV:* `{JobName}`\n" +
                $"🎭 *DURUM:* {statusText}\n{divider}\n" +
                $"✨ *BAŞARILI:* `{SuccessCount}`\n" +
                $"❌ *HATALI:* `{FailedCount}`\n{divider}\n" +
                $"{statusEmoji} _Sistem durumu anlık olarak optimize edildi._\n" +
                "📎 _Detaylı analiz PDF raporu ektedir._";

            // Sends to exactly one recipient, the phone number stored in settings.
            var recipients = new System.Collections.Generic.List<string> { settings.UserPhone };
            
            await _notificationService.SendAsync(new NotificationRequest
            {
                Phones = recipients,
                Message = message,
                FilePath = tempPath,
                Channel = NotificationChannel.WhatsApp
            });
        }
        catch (Exception ex)
        {
            await new DialogService().ShowErrorAsync("Mesaj Gönderilemedi", ex.Message);
        }
        finally
        {
            // The send is awaited before this runs, so the file exists for the whole send. It is
            // removed whether the send succeeded or failed, and any error while deleting it is
            // ignored.
            if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
            {
                try { File.Delete(tempPath); } catch { }
            }
        }
    }
}
