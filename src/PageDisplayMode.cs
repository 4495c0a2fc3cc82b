namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// How pages are placed in rows: one page a row, facing pairs, or a cover page followed by pairs.
    /// The continuous modes show as many rows as fit in the client area, the pages in columns.
    /// </summary>
    internal enum PageDisplayMode {
        SinglePage,
        FacingPage,
        CoverFacingPage,
        FacingPageContinuous,
        CoverFacingPageContinuous
    }
}
