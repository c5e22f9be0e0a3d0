// Stand-in for QuestPDF built on PdfSharpCore: licence setting, document contracts and text style.
namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    public interface IDocument
    {
        DocumentMetadata GetMetadata();
        void Compose(IDocumentContainer container);
    }

    public interface IDocumentContainer { }

    public interface IContainer { }

    public class DocumentMetadata
    {
        /// <summary>
        /// This stub's metadata has no fields and nothing reads it, unlike QuestPDF, which writes
        /// the title and author into the PDF.
        /// </summary>
        public static DocumentMetadata Default => new();
    }

    /// <summary>Text settings; unset values are taken from the enclosing default style.</summary>
    public class TextStyle
    {
        internal float? Size;
        internal bool? Bold, Italic;
        internal string? Color, Family;

        public TextStyle FontSize(float value) => With(s => s.Size = value);
        public TextStyle FontFamily(string value) => With(s => s.Family = value);

        internal TextStyle With(Action<TextStyle> set)
        {
            var s = (TextStyle)MemberwiseClone();
            set(s);
            return s;
        }

        internal TextStyle Over(TextStyle top) => new()
        {
            Size = top.Size ?? Size, Bold = top.Bold ?? Bold, Italic = top.Italic ?? Italic,
            Color = top.Color ?? Color, Family = top.Family ?? Family
        };
    }
}
