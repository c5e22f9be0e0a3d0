/*
 * Renders each of the three PDF reports from hand-built data and reads the result back as text
 * through the external pdftotext program, so the assertions check what a reader would see rather
 * than PDF internals. Every test passes its bytes through ReadText, which fails the test if the
 * bytes lack a PDF header or if the tool exits with a nonzero code.
 */
using System.Diagnostics;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Infrastructure.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.Reports;

public class PdfServiceTests
{
    private readonly IPdfService _pdf = new PdfService();

    /// <summary>Checks the bytes are a PDF and returns its text as pdftotext (poppler-utils) reads it.</summary>
    private static string ReadText(byte[] pdf)
    {
        // Checking the four-byte header first gives a clear failure when something other than a
        // PDF comes back, before the external tool runs.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, pdf);
        // The -layout flag keeps each table row on one line, which the regex assertions on item
        // rows rely on; the trailing dash sends the text to standard output.
        using var p = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true })!;
        var text = p.StandardOutput.ReadToEnd();
        // Reading all output before waiting avoids blocking on a full pipe, and the wait makes
        // ExitCode available.
        p.WaitForExit();
        File.Delete(file);
        Assert.Equal(0, p.ExitCode);
        return text;
    }

    [Fact]
    public void PassedJobsReport_FlowsRowsOntoASecondPage()
    {
        // Twenty-four rows are enough to push the table onto a second page, so both the last row
        // and a two-page footer must appear.
        var jobs = Enumerable.Range(1, 24).Select(i => new PassedJob
        {
            JobId = Guid.NewGuid(), JobName = $"Gece Yedeği Şube {i}", JobType = "database",
            PlannedExecutionTime = new DateTime(2026, 3, 1, 2, 0, 0), DetectedAt = new DateTime(2026, 3, 1, 4, 15, 0)
        }).ToList();

        var text = ReadText(_pdf.GeneratePassedJobsReport(jobs));

        Assert.Contains("Gece Yedeği Şube 24", text);
        Assert.Contains("Sayfa 1 / 2", text);
        Assert.Contains("Sayfa 2 / 2", text);
        Assert.Contains("24 KRİTİK GECİKME", text);
    }

    [Fact]
    public void BackupReport_ListsEachItemWithStatusAndError()
    {
        var model = new BackupResultDto
        {
            JobName = "Muhasebe Günlük", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, TotalItems = 2, SuccessCount = 1, FailedCount = 1, TotalSizeByte = 3 * 1024 * 1024,
            Items =
            {
                new BackupItemDetailDto { ItemName = "muhasebe.sql", FullPath = "/yedek/muhasebe.sql", IsSuccess = true, FileSize = 3 * 1024 * 1024 },
                new BackupItemDetailDto { ItemName = "stok.sql", FullPath = "/yedek/stok.sql", ErrorMessage = "Bağlantı zaman aşımı" }
            }
        };

        var text = ReadText(_pdf.GenerateBackupReport(model));

        Assert.Contains("Muhasebe Günlük", text);
        Assert.Contains("Toplam Boyut: 3 MB", text);
        Assert.Matches(@"muhasebe\.sql\s+3 MB\s+Başarılı\s+-", text);
        // The failed item sets no FileSize, so it shows a zero size beside its error text; the
        // optional space in "0 ?B" accepts either spacing of that zero.
        Assert.Matches(@"stok\.sql\s+0 ?B\s+Hatalı\s+Bağlantı zaman aşımı", text);
    }

    [Fact]
    public void ThreatReport_ListsRansomwareAndSuspiciousFiles()
    {
        var summary = new ThreatSummary
        {
            JobName = "Belgeler Haftalık", RansomwareFiles = { "/veri/fatura.pdf.locked" }, SuspiciousFiles = { "/veri/rapor.docx" }, HasRansomware = true, HasSuspicious = true
        };

        var text = ReadText(_pdf.GenerateThreatReport(summary));

        Assert.Contains("Belgeler Haftalık", text);
        Assert.Contains("FİDYE YAZILIMI TESPİT EDİLDİ", text);
        Assert.Contains("/veri/fatura.pdf.locked", text);
        Assert.Contains("/veri/rapor.docx", text);
    }
}
