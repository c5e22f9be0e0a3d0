/*
 * Renders the threat-scan PDF from a ThreatSummary using the same A4 page template and
 * ReportLayout parts as the backup report. The header status is chosen from the summary's flags. A
 * summary box gives the counts, a two-column table lists every ransomware file and then every
 * suspicious file, and a fixed note closes the content. The summary is only read, never changed.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvaTix.SaaS.Backup.Shared.Reports
{
    /// <summary>
    /// Report of the early threat scan of a job: a row per file found as ransomware, then per
    /// file found suspicious.
    /// </summary>
    public class ThreatReportDocument : IDocument
    {
        private readonly ThreatSummary _summary;

        public ThreatReportDocument(ThreatSummary summary)
        {
            _summary = summary;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container)
        {
            container.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Helvetica"));

                // Ransomware takes precedence: when both flags are true the title reads
                // ransomware. The title uses the flags, not the lists, so a summary with listed
                // files but both flags false is titled "TEHDİT BULUNMADI" while still showing
                // rows.
                var status = _summary.HasRansomware ? "FİDYE YAZILIMI TESPİT EDİLDİ"
                    : _summary.HasSuspicious ? "ŞÜPHELİ DOSYA TESPİT EDİLDİ" : "TEHDİT BULUNMADI";
                ReportLayout.Header(page.Header(), "Güvenlik Tarama Raporu", status);

                page.Content().PaddingVertical(20).Column(col =>
                {
                    col.Item().Background(Colors.Grey.Lighten4).Padding(10).Column(c =>
                    {
                        c.Item().Text($"İş Adı: {_summary.JobName}").SemiBold();
                        // These counts are the list lengths, so they always match the number of
                        // rows in the table below.
                        c.Item().Text($"Fidye Yazılımı: {_summary.RansomwareFiles.Count} dosya   Şüpheli: {_summary.SuspiciousFiles.Count} dosya");
                    });

                    col.Item().PaddingTop(20).Table(table =>
                    {
                        // With a 5:2 split, the file column gets five sevenths of the roughly
                        // 515-point usable width, about 368 points, and the threat column about
                        // 147.
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(5); // Dosya
                            columns.RelativeColumn(2); // Tehdit
                        });

                        table.Header(header =>
                        {
                            header.Cell().Element(ReportLayout.HeaderCell).Text("DOSYA").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("TEHDİT").SemiBold();
                        });

                        // Each file adds two cells, keeping rows aligned. Ransomware rows come
                        // first, then suspicious ones, and a path listed twice appears twice.
                        foreach (var file in _summary.RansomwareFiles)
                        {
                            table.Cell().Element(ReportLayout.RowCell).Text(file).FontSize(9);
                            table.Cell().Element(ReportLayout.RowCell).Text("FİDYE YAZILIMI").SemiBold().FontColor(Colors.Red.Medium);
                        }

                        foreach (var file in _summary.SuspiciousFiles)
                        {
                            table.Cell().Element(ReportLayout.RowCell).Text(file).FontSize(9);
                            table.Cell().Element(ReportLayout.RowCell).Text("ŞÜPHELİ").SemiBold().FontColor(Colors.Orange.Medium);
                        }
                    });

                    col.Item().PaddingTop(30).Background(Colors.Orange.Lighten5).Padding(10).Column(c =>
                    {
                        c.Item().Text("Sistem Notu:").FontColor(Colors.Orange.Medium).SemiBold();
                        // This note is fixed text printed on every report, regardless of what the
                        // summary holds.
                        c.Item().Text("Bu rapor, yedekleme öncesi güvenlik taramasında işaretlenen dosyaları listeler. Fidye yazılımı tespit edildiğinde yedekleme durdurulur; şüpheli dosyalarda devam etmek kullanıcının onayına bağlıdır.");
                    });
                });

                ReportLayout.Footer(page.Footer());
            });
        }
    }
}
