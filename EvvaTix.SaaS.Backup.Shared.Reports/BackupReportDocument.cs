/*
 * Lays out the PDF report of one backup run from a BackupResultDto. Compose describes a single A4
 * page template, and QuestPDF repeats its header and footer on each page while the item table
 * flows on to further pages. The shared header, footer and cell styles come from ReportLayout, and
 * sizes are formatted by SizeText. The document only reads the model passed to the constructor, so
 * the DTO must be fully filled before the PDF is generated.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvaTix.SaaS.Backup.Shared.Reports
{
    /// <summary>
    /// Report of one backup run: the job, its times, counts and total size, and a row per item
    /// with its size, status and error.
    /// </summary>
    public class BackupReportDocument : IDocument
    {
        private readonly BackupResultDto _model;

        public BackupReportDocument(BackupResultDto model)
        {
            _model = model;
        }

        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container)
        {
            container.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Helvetica"));

                // The status line is built from the DTO's own counters, for example "3 BAŞARILI /
                // 1 HATALI". ReportLayout always draws it in red, even when nothing failed.
                ReportLayout.Header(page.Header(), "Yedekleme Raporu",
                    $"{_model.SuccessCount} BAŞARILI / {_model.FailedCount} HATALI");

                page.Content().PaddingVertical(20).Column(col =>
                {
                    // The managers stamp the run times in UTC; the report shows them in local time.
                    col.Item().Background(Colors.Grey.Lighten4).Padding(10).Column(c =>
                    {
                        c.Item().Text($"İş Adı: {_model.JobName}").SemiBold();
                        // ToLocalTime returns a Local-kind value unchanged and treats an
                        // Unspecified-kind value as UTC, so both kinds still print as local times.
                        c.Item().Text($"Başlangıç: {_model.StartTime.ToLocalTime():dd.MM.yyyy HH:mm:ss}   Bitiş: {_model.EndTime.ToLocalTime():dd.MM.yyyy HH:mm:ss}");
                        // The totals are printed as stored in the DTO and are not recounted from
                        // Items, so they show whatever the producer set even if they differ from
                        // the rows below.
                        c.Item().Text($"Toplam Öğe: {_model.TotalItems}   Başarılı: {_model.SuccessCount}   Hatalı: {_model.FailedCount}   Toplam Boyut: {SizeText.Format(_model.TotalSizeByte)}");
                    });

                    col.Item().PaddingTop(20).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            // The relative widths 3:1:1:3 split the usable width into eighths.
                            // About 515 points remain on A4 after the 40-point margins, so the
                            // item and error columns get about 193 points each and the size and
                            // status columns about 64.
                            columns.RelativeColumn(3); // Öğe
                            columns.RelativeColumn(1); // Boyut
                            columns.RelativeColumn(1); // Durum
                            columns.RelativeColumn(3); // Hata
                        });

                        table.Header(header =>
                        {
                            header.Cell().Element(ReportLayout.HeaderCell).Text("ÖĞE / YOL").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("BOYUT").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("DURUM").SemiBold();
                            header.Cell().Element(ReportLayout.HeaderCell).Text("HATA").SemiBold();
                        });

                        // Each item adds exactly four cells, and the table fills them row by row,
                        // so any added column needs one more cell here to keep the rows aligned.
                        // An empty Items list leaves only the header row.
                        foreach (var item in _model.Items)
                        {
                            table.Cell().Element(ReportLayout.RowCell).Column(c =>
                            {
                                c.Item().Text(item.ItemName).SemiBold().FontSize(10);
                                c.Item().Text(item.FullPath).FontSize(8).FontColor(Colors.Grey.Medium);
                            });
                            table.Cell().Element(ReportLayout.RowCell).Text(SizeText.Format(item.FileSize)).FontSize(9);
                            // StatusText and the colour both derive from IsSuccess, so the word
                            // and its green or red colour always agree.
                            table.Cell().Element(ReportLayout.RowCell).Text(item.StatusText).SemiBold()
                                .FontColor(item.IsSuccess ? Colors.Green.Medium : Colors.Red.Medium);
                            // Only a null message becomes "-". An empty string leaves the cell
                            // blank.
                            table.Cell().Element(ReportLayout.RowCell).Text(item.ErrorMessage ?? "-").FontSize(9);
                        }
                    });
                });

                ReportLayout.Footer(page.Footer());
            });
        }
    }
}
