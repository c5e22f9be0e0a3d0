// Stand-in for QuestPDF built on PdfSharpCore: page sizes in points and the Material colours the reports use.
namespace QuestPDF.Helpers
{
    public record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static PageSize A4 => new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public static class Grey
        {
            public const string Lighten4 = "#F5F5F5", Lighten2 = "#E0E0E0", Medium = "#9E9E9E";
        }

        public static class Orange
        {
            public const string Lighten5 = "#FFF3E0", Medium = "#FF9800";
        }

        public static class Red
        {
            public const string Medium = "#F44336";
        }

        public static class Green
        {
            public const string Medium = "#4CAF50";
        }
    }
}
