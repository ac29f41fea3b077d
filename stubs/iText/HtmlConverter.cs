// Plain stand-in for iText's pdfHTML renderer (iText.Html2pdf.HtmlConverter): writes the text of the
// HTML document (tags dropped, block elements as line breaks) into a PDF with PDFsharp.
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace iText.Html2pdf;

public static class HtmlConverter
{
    /// <summary>
    /// Unlike iText's pdfHTML, which lays out the HTML with its CSS, images and tables, this keeps
    /// only the text, one line per block, in a single 10-point font, and never wraps long lines.
    /// </summary>
    public static void ConvertToPdf(string html, Stream pdfStream)
    {
        GlobalFontSettings.FontResolver ??= new SystemFontResolver();
        var text = Regex.Replace(html ?? "", @"<(script|style|head)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d|/li|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", ""));
        var lines = text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0).ToList();

        using var document = new PdfDocument();
        var font = new XFont(SystemFontResolver.Family, 10);
        XGraphics graphics = null;
        double y = 0, height = 0;
        foreach (var line in lines.DefaultIfEmpty(""))
        {
            if (graphics == null || y > height - 40)
            {
                graphics?.Dispose();
                var page = document.AddPage();
                graphics = XGraphics.FromPdfPage(page);
                (y, height) = (40, page.Height.Point);
            }

            graphics.DrawString(line, font, XBrushes.Black, 40, y);
            y += 14;
        }

        graphics?.Dispose();
        document.Save(pdfStream, false);
    }

    /// <summary>Gives PDFsharp one TrueType font of this machine for every face.</summary>
    private sealed class SystemFontResolver : IFontResolver
    {
        public const string Family = "Document";

        private static readonly Lazy<byte[]> Font = new(() => File.ReadAllBytes(
            new[] { "/usr/share/fonts", "/usr/local/share/fonts", "C:/Windows/Fonts" }.Where(Directory.Exists)
                .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories))
                .OrderBy(f => Path.GetFileName(f) == "DejaVuSans.ttf" ? 0 : 1).FirstOrDefault()
            ?? throw new FileNotFoundException("No TrueType font found for the PDF.")));

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new(Family);
        public byte[] GetFont(string faceName) => Font.Value;
    }
}
