/*
 * Renders three kinds of reports to PDF bytes by passing the model to a QuestPDF document class
 * and generating the document in memory.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using EvvaTix.SaaS.Backup.Shared.Reports;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.Collections.Generic;

namespace EvvaTix.SaaS.Backup.Infrastructure.Services
{
    public class PdfService : IPdfService
    {
        public byte[] GenerateBackupReport(BackupResultDto model)
        {
            // QuestPDF throws on generation until a license type is set. This is a global setting,
            // so setting it again on every call only repeats the same value.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            return new BackupReportDocument(model).GeneratePdf();
        }
        public byte[] GenerateThreatReport(ThreatSummary summary)
        {
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            return new ThreatReportDocument(summary).GeneratePdf();
        }

        public byte[] GeneratePassedJobsReport(List<PassedJob> jobs)
        {
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            return new PassedJobsReportDocument(jobs).GeneratePdf();
        }
    }
}
