/*
 * Holds the page parts shared by the report documents. Header draws the logo, the product and
 * report titles, the render time and a status line. Footer draws a rule, page numbering and a
 * fixed notice. HeaderCell and RowCell are passed to Element and return a styled inner container
 * into which the caller writes the cell's text.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvaTix.SaaS.Backup.Shared.Reports
{
    /// <summary>
    /// Header, footer and cell styles of the passed-jobs, backup and threat reports.
    /// </summary>
    internal static class ReportLayout
    {
        public static void Header(IContainer container, string title, string status)
        {
            container.PaddingBottom(10).BorderBottom(1).BorderColor(Colors.Grey.Lighten2).Row(row =>
            {
                // The logo comes from PassedJobsReportDocument.ChronoSvg and is fixed at 30 points
                // wide; the two relative items share the rest of the row equally.
                row.ConstantItem(30).AlignTop().Svg(PassedJobsReportDocument.ChronoSvg);

                row.RelativeItem().PaddingLeft(20).Column(col =>
                {
                    col.Item().Text("CHRONO BACKUP").FontSize(14).ExtraBold().FontColor("#1e3a8a");
                    col.Item().Text(title).FontSize(10).SemiBold().FontColor(Colors.Orange.Medium);
                    col.Item().Text("EvvaTix SaaS Kurumsal Yedekleme Yönetimi").FontSize(8).Italic().FontColor(Colors.Grey.Medium);
                });

                row.RelativeItem().AlignRight().Column(col =>
                {
                    // Uses the local clock of the machine rendering the report, not the jobs' time
                    // zone, so the stamp can differ from the planned times in a report.
                    col.Item().Text(DateTime.Now.ToString("dd.MM.yyyy HH:mm")).FontSize(10);
                    // The status is always red, whatever text the caller passes.
                    col.Item().PaddingTop(5).Text(status).SemiBold().FontColor(Colors.Red.Medium).FontSize(10);
                });
            });
        }

        public static void Footer(IContainer container)
        {
            container.PaddingTop(10).AlignCenter().Column(c =>
            {
                c.Item().LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten2);
                c.Item().PaddingTop(5).Text(x =>
                {
                    x.Span("EvvaTix SaaS Backup - Sayfa ");
                    // CurrentPageNumber and TotalPages are filled in at render time, giving for
                    // example "Sayfa 2 / 5" on the second of five pages.
                    x.CurrentPageNumber();
                    x.Span(" / ");
                    x.TotalPages();
                });
                c.Item().Text("© 2026 Chrono Backup Systems - Tüm Hakları Saklıdır.").FontSize(8).FontColor(Colors.Grey.Medium);
            });
        }

        /// <summary>
        /// Each fluent call wraps what follows it. The 5-point vertical padding therefore sits
        /// outside the border and grey background, while the left padding sits inside. The 9-point
        /// default text style applies only to text placed in this cell.
        /// </summary>
        public static IContainer HeaderCell(IContainer container) => container
            .DefaultTextStyle(x => x.FontSize(9))
            .PaddingVertical(5)
            .BorderBottom(1).BorderColor(Colors.Grey.Medium)
            .Background(Colors.Grey.Lighten4)
            .PaddingLeft(5);

        /// <summary>
        /// The border is applied before the padding, so the thin bottom line sits below the 8-point
        /// vertical padding and spans the cell's full width.
        /// </summary>
        public static IContainer RowCell(IContainer container) => container
            .BorderBottom(0.5f)
            .BorderColor(Colors.Grey.Lighten2)
            .PaddingVertical(8).PaddingLeft(5);
    }
}
