/*
 * Opens the PDF named on the command line and lays it out in an 800 by 600 client area with the
 * chosen display mode and scale. It scrolls to the requested vertical position, then prints each
 * visible page part and the last view change the layout reported. The ViewChanged handler is
 * attached before ApplyScale and ScrollTo so that the arguments those calls raise are captured in
 * viewChange.
 */
using System;
using System.Drawing;
using System.Globalization;

using ceTe.DynamicPDF.Viewer;

/// <summary>
/// Lays out a PDF in an 800x600 client area and prints the visible page parts.
/// Usage: Example FILE.pdf MODE SCALE VERTICAL-POSITION, for example sample.pdf FacingPage 0.5 0.
/// </summary>
internal static class Program {

    private static int Main(string[] args) {
        // Any argument count other than four prints the usage line and exits with code 2.
        if (args.Length != 4) {
            Console.Error.WriteLine("usage: Example FILE.pdf SinglePage|FacingPage|CoverFacingPage|FacingPageContinuous|CoverFacingPageContinuous SCALE VERTICAL-POSITION");
            return 2;
        }
        // Enum.Parse needs the exact mode name and throws on an unknown one.
        PageDisplayMode mode = Enum.Parse<PageDisplayMode>(args[1]);
        // The invariant culture makes a scale such as 0.5 parse the same under any locale.
        float scale = float.Parse(args[2], CultureInfo.InvariantCulture);
        int verticalPosition = int.Parse(args[3], CultureInfo.InvariantCulture);

        PageLayout layout = new PageLayout(new PdfDocument(args[0]), new Rectangle(0, 0, 800, 600));
        layout.PageDisplayMode = mode;
        ViewChangeArgs viewChange = null;
        layout.ViewChanged += delegate(object sender, ViewChangeArgs changeArgs) {
            viewChange = changeArgs;
        };
        layout.ApplyScale(scale);
        layout.ScrollTo(0, verticalPosition, true);

        foreach (PageLayoutItem item in layout.PageRectangles) {
            Console.WriteLine("page {0}: source ({1}, {2}) destination ({3}, {4}) size {5}x{6} scale {7}",
                item.PageIndex, item.Source.X, item.Source.Y, item.Destination.X, item.Destination.Y,
                item.Size.Width, item.Size.Height, item.Scale.ToString(CultureInfo.InvariantCulture));
        }
        Console.WriteLine("view changed: row height {0}, vertical position {1}, row width {2}, cover mode {3}, pages per row {4}",
            viewChange.RowHeight, viewChange.VerticalPosition, viewChange.RowWidth, viewChange.IsCoverMode, viewChange.PagesPerRow);
        return 0;
    }
}
