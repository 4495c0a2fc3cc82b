namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// How pages are placed in rows: one page a row, facing pairs, or a cover page followed by pairs.
    /// </summary>
    internal enum PageDisplayMode {
        SinglePage,
        FacingPage,
        CoverFacingPage
    }
}
