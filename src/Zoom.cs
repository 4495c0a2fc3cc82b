namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// FitWidth fits each page's width to the client area, FitPage its whole page.
    /// </summary>
    internal enum Zoom {
        FitWidth,
        FitPage
    }
}
