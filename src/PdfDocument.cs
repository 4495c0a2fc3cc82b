namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// A PDF file's page sizes in points, read once with PdfPig when the document is opened. One
    /// point is one pixel at scale 1.
    /// </summary>
    internal class PdfDocument {
        private double[] _PageWidths;
        private double[] _PageHeights;

        internal PdfDocument(string filePath) {
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(filePath)) {
                _PageWidths = new double[document.NumberOfPages];
                _PageHeights = new double[document.NumberOfPages];
                for (int index = 0; index < document.NumberOfPages; index++) {
                    UglyToad.PdfPig.Content.Page page = document.GetPage(index + 1);
                    _PageWidths[index] = page.Width;
                    _PageHeights[index] = page.Height;
                }
            }
        }

        internal int PageCount {
            get {
                return _PageWidths.Length;
            }
        }

        internal double GetPageWidth(int pageIndex) {
            return _PageWidths[pageIndex];
        }

        internal double GetPageHeight(int pageIndex) {
            return _PageHeights[pageIndex];
        }
    }
}
