/*
 * Renders a PDF report with one row per backup job that was not run on time, showing each job's
 * name and ID, type, planned time and delay. The constructor stores the job list, and QuestPDF
 * calls Compose to lay out the page. The page is built from a shared header, a four-column table,
 * a static note box and a shared footer, using ReportLayout helpers for the header, footer and
 * cell styles.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvaTix.SaaS.Backup.Shared.Reports
{
    public class PassedJobsReportDocument : IDocument
    {
        /// <summary>
        /// The list is kept as passed in, not copied, so changes made to it before rendering appear
        /// in the report.
        /// </summary>
        private readonly List<PassedJob> _jobs;

        // Saat ikonu SVG (Zaman Gecikmesi teması)
        internal const string ChronoSvg = @"
        <svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 224 224'>
            <path fill='#1e3a8a' d='M 112,10 C 55.6,10 10,55.6 10,112 C 10,168.4 55.6,214 112,214 C 168.4,214 214,168.4 214,112 C 214,55.6 168.4,10 112,10 M 112,40 C 151.8,40 184,72.2 184,112 C 184,151.8 151.8,184 112,184 C 72.2,184 40,151.8 40,112 C 40,72.2 72.2,40 112,40 M 156.6,50.6 L 166.6,60.6 L 110,117.2 L 100,107.2 Z M 112,50 C 77.7,50 50,77.7 50,112 C 50,146.3 77.7,174 112,174 C 146.3,174 174,146.3 174,112 C 174,104 172.5,96.3 169.9,89.4 L 151,108.3 C 153.5,109.8 155,110.5 155,112 C 155,135.8 135.8,155 112,155 C 88.2,155 69,135.8 69,112 C 69,88.2 88.2,69 112,69 C 126.8,69 140,76.5 147.9,87.9 L 162,73.8 C 149.6,60.4 131.8,50 112,50' />
        </svg>";

        /// <summary>
        /// The list must not be null, since Compose reads its Count and iterates it.
        /// </summary>
        public PassedJobsReportDocument(List<PassedJob> jobs)
        {
            _jobs = jobs;
        }

        /// <summary>
        /// No title or author is set, so the PDF carries QuestPDF's default metadata.
        /// </summary>
        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        /// <summary>
        /// This defines one page template, and QuestPDF flows the table onto further A4 pages as
        /// needed, repeating the table header on each page.
        /// </summary>
        public void Compose(IDocumentContainer container)
        {
            container.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Helvetica"));

                // HEADER
                // The critical-delay count is simply the number of jobs passed in, so every
                // listed job counts as critical; an empty list prints zero and an empty table
                // with only its header.
                ReportLayout.Header(page.Header(), "Atlanan Yedekleme İşleri", $"{_jobs.Count} KRİTİK GECİKME");

                // CONTENT
                page.Content().PaddingVertical(20).Column(col =>
                {
                    // TABLO
                    col.Item().Table(table =>
                    {
                        // Widths are shared 3:1:2:2 across the space between margins. On A4 (595
                        // pt wide, minus 80 pt of margins, leaving 515 pt), the columns are about
                        // 193, 64, 129 and 129 pt.
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(3); // Job Adı
                            columns.RelativeColumn(1); // Tip
                            columns.RelativeColumn(2); // Plan
                            columns.RelativeColumn(2); // Gecikme
                        });

                        // Başlıklar
                        table.Header(header =>
                        {
                            header.Cell().Element(ReportLayout.HeaderCell).Text("İŞ ADI / JOB ID").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("TİP").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("PLANLANAN").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("GECİKME").SemiBold();
                        });

                        // Each job adds exactly four cells, in header order. The table fills cells
                        // row by row, so an extra or missing cell would shift every later row.
                        foreach (var job in _jobs)
                        {
                            table.Cell().Element(ReportLayout.RowCell).Column(c =>
                            {
                                c.Item().Text(job.JobName).SemiBold().FontSize(10);
                                c.Item().Text(job.JobId.ToString()).FontSize(8).FontColor(Colors.Grey.Medium);
                            });

                            // A null type prints "N/A". ToUpper follows the current culture, so
                            // under Turkish culture "i" becomes "İ".
                            table.Cell().Element(ReportLayout.RowCell).Text(job.JobType?.ToUpper() ?? "N/A").FontSize(9);
                            // The format drops the year and seconds, so 5 March 14:07 prints
                            // "05.03 14:07". The colon follows the current culture's time
                            // separator.
                            table.Cell().Element(ReportLayout.RowCell).Text(job.PlannedExecutionTime.ToString("dd.MM HH:mm"));
                            // The delay text is printed exactly as stored, with no formatting
                            // applied here.
                            table.Cell().Element(ReportLayout.RowCell).Text(job.DelayDuration).SemiBold().FontColor(Colors.Red.Medium);
                        }
                    });

                    // ÖNEMLİ NOT KUTUSU
                    col.Item().PaddingTop(30).Background(Colors.Orange.Lighten5).Padding(10).Column(c =>
                    {
                        c.Item().Text("Sistem Notu:").FontColor(Colors.Orange.Medium).SemiBold();
                        // The note text is fixed and does not depend on the listed jobs.
                        c.Item().Text("Bu rapor, belirlenen zaman dilimi içerisinde çalıştırılamayan yedekleme görevlerini listeler. Listelenen veriler denetim (audit) amaçlıdır ve manuel müdahale gerektirir.");
                    });
                });

                // FOOTER
                ReportLayout.Footer(page.Footer());
            });
        }
    }
}
