using A;
using MigraDocCore.DocumentObjectModel;

namespace solreVan.Publishing.Pdf
{
    /// <summary>
    /// Sets the fonts and colors of the report: the body font, and the styles PdfPublisher names
    /// for the title, the properties heading, the bullet lines and the alerts. The style names
    /// come from the hidden string table.
    /// </summary>
    internal static class PDFColorPicker
    {
        public static void Set(Document document)
        {
            Style normal = document.Styles[StyleNames.Normal];
            normal.Font.Name = "Arial";
            normal.Font.Size = 10;
            normal.Font.Color = Colors.Black;

            Style title = document.Styles.AddStyle(DM.Acf648e4f157042ee828207c01db1367c, StyleNames.Normal);
            title.Font.Size = 16;
            title.Font.Bold = true;

            Style properties = document.Styles.AddStyle(DM.A59fbffabc8224fdeaf28bfd133618403, StyleNames.Normal);
            properties.Font.Size = 12;
            properties.Font.Bold = true;

            Style bullet = document.Styles.AddStyle(DM.Ad425d37bab6742d0b0c2bb82f047b287, StyleNames.Normal);
            bullet.ParagraphFormat.LeftIndent = Unit.FromCentimeter(0.5);

            Style alert = document.Styles.AddStyle(DM.Afd7ac334b52b4768aa698f659dbd8a717, StyleNames.Normal);
            alert.Font.Color = Colors.Red;
        }
    }
}
