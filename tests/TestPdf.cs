using System;
using System.Drawing;
using System.IO;

using ceTe.DynamicPDF.Viewer;
using UglyToad.PdfPig.Writer;

/// <summary>
/// Builds PDFs with PdfPig in a temporary folder and opens them as the example does.
/// </summary>
internal static class TestPdf {

    /// <summary>
    /// The page sizes of example/sample.pdf, in points.
    /// </summary>
    internal static readonly double[] Sample = { 612, 792, 842, 595, 612, 792, 595, 842, 612, 792 };

    /// <summary>
    /// Opens a PDF whose pages have the given sizes, given as width, height, width, height ...
    /// </summary>
    internal static PdfDocument Open(params double[] sizes) {
        PdfDocumentBuilder builder = new PdfDocumentBuilder();
        for (int index = 0; index < sizes.Length; index += 2) {
            builder.AddPage(sizes[index], sizes[index + 1]);
        }
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllBytes(path, builder.Build());
        try {
            return new PdfDocument(path);
        }
        finally {
            File.Delete(path);
        }
    }

    /// <summary>
    /// A PageLayout in an 800x600 client area, in the mode and at the scale given.
    /// </summary>
    internal static PageLayout Layout(PageDisplayMode mode, float scale, params double[] sizes) {
        PageLayout layout = new PageLayout(Open(sizes), new Rectangle(0, 0, 800, 600));
        layout.PageDisplayMode = mode;
        layout.ApplyScale(scale);
        return layout;
    }

    internal static PageLayout2 Layout2(PageDisplayMode mode, float scale, params double[] sizes) {
        PageLayout2 layout = new PageLayout2(Open(sizes), new Rectangle(0, 0, 800, 600), mode);
        layout.ApplyScale(scale);
        return layout;
    }
}
