using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EvvaTix.SaaS.Backup.Shared.Reports
{
    /// <summary>
    /// Header, footer and cell styles of the backup and threat reports, laid out as in
    /// PassedJobsReportDocument.
    /// </summary>
    internal static class ReportLayout
    {
        // Saat ikonu SVG (Zaman Gecikmesi teması)
        private const string ChronoSvg = @"
        <svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 224 224'>
            <path fill='#1e3a8a' d='M 112,10 C 55.6,10 10,55.6 10,112 C 10,168.4 55.6,214 112,214 C 168.4,214 214,168.4 214,112 C 214,55.6 168.4,10 112,10 M 112,40 C 151.8,40 184,72.2 184,112 C 184,151.8 151.8,184 112,184 C 72.2,184 40,151.8 40,112 C 40,72.2 72.2,40 112,40 M 156.6,50.6 L 166.6,60.6 L 110,117.2 L 100,107.2 Z M 112,50 C 77.7,50 50,77.7 50,112 C 50,146.3 77.7,174 112,174 C 146.3,174 174,146.3 174,112 C 174,104 172.5,96.3 169.9,89.4 L 151,108.3 C 153.5,109.8 155,110.5 155,112 C 155,135.8 135.8,155 112,155 C 88.2,155 69,135.8 69,112 C 69,88.2 88.2,69 112,69 C 126.8,69 140,76.5 147.9,87.9 L 162,73.8 C 149.6,60.4 131.8,50 112,50' />
        </svg>";

        public static void Header(IContainer container, string title, string status)
        {
            container.PaddingBottom(10).BorderBottom(1).BorderColor(Colors.Grey.Lighten2).Row(row =>
            {
                row.ConstantItem(30).AlignTop().Svg(ChronoSvg);

                row.RelativeItem().PaddingLeft(20).Column(col =>
                {
                    col.Item().Text("CHRONO BACKUP").FontSize(14).ExtraBold().FontColor("#1e3a8a");
                    col.Item().Text(title).FontSize(10).SemiBold().FontColor(Colors.Orange.Medium);
                    col.Item().Text("EvvaTix SaaS Kurumsal Yedekleme Yönetimi").FontSize(8).Italic().FontColor(Colors.Grey.Medium);
                });

                row.RelativeItem().AlignRight().Column(col =>
                {
                    col.Item().Text(DateTime.Now.ToString("dd.MM.yyyy HH:mm")).FontSize(10);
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
                    x.CurrentPageNumber();
                    x.Span(" / ");
                    x.TotalPages();
                });
                c.Item().Text("© 2026 Chrono Backup Systems - Tüm Hakları Saklıdır.").FontSize(8).FontColor(Colors.Grey.Medium);
            });
        }

        public static IContainer HeaderCell(IContainer container) => container
            .DefaultTextStyle(x => x.FontSize(9))
            .PaddingVertical(5)
            .BorderBottom(1).BorderColor(Colors.Grey.Medium)
            .Background(Colors.Grey.Lighten4)
            .PaddingLeft(5);

        public static IContainer RowCell(IContainer container) => container
            .BorderBottom(0.5f)
            .BorderColor(Colors.Grey.Lighten2)
            .PaddingVertical(8).PaddingLeft(5);
    }
}
