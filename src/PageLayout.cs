/*
 * Works out where the pages of a PdfDocument sit in a scrollable view and which part of each page
 * is drawn. ApplyScale and SetZoom fill parallel per-page arrays: scaled widths and heights, the
 * top of each page's row, and the total content height. They do this in the layout of the current
 * display mode: one page a row, facing pairs, or a lone cover page followed by pairs. ScrollTo and
 * GoToPage then find the row at a vertical position, clip its one or two pages against the client
 * size into PageLayoutItem entries in PageRectangles, clamp the positions and raise ViewChanged
 * with the row's size. The scroll code only reads what the scale code last wrote, so after
 * changing PageDisplayMode or Scale, ApplyScale has to run before the next scroll.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.CompilerServices;

using ceTe.DynamicPDF.Viewer;

internal partial class PageLayout {

    /// <summary>
    /// Backing delegate of the ViewChanged event. The accessors combine into it and OnViewChanged
    /// invokes it.
    /// </summary>
    private ViewChangedHandler _ScrollViewportPositionEventHandler;
    /// <summary>
    /// Factor last given to ApplyScale or to the constructor. FitScale lowers it in place without
    /// rebuilding the page arrays.
    /// </summary>
    internal float Scale;
    internal ViewChangedEventArgs LastViewChangedArgs;

    /// <summary>
    /// DateTime.Now.Ticks of the last vertical scroll or MarkUpdateTime call.
    /// </summary>
    private long _LastScrollTime;

    /// <summary>
    /// PageLayoutItem entries of the last layout. Each layout method clears the list and adds one
    /// item for each page whose visible width and height are both positive.
    /// </summary>
    private ArrayList _PageRectangles;

    /// <summary>
    /// Scaled page widths, one per page. The scale and zoom passes rewrite them from
    /// _OriginalPageSizes.
    /// </summary>
    private int[] _PageSizes;
    private int[] _PageHeights;
    /// <summary>
    /// Page widths and heights as read from the document, rounded once in the constructor. Every
    /// scale pass multiplies these, so scaling again and again never compounds truncation.
    /// </summary>
    private int[] _OriginalPageSizes;
    private int[] _OriginalPageHeights;
    /// <summary>
    /// Height of all rows together, including the space below the last row. The continuous layout
    /// uses it to cap the vertical position and to center a document shorter than the client.
    /// </summary>
    private int _PageHeightSum;
    private int _PageCount;
    /// <summary>
    /// Widest page of each column plus one _HorizontalBorder. Only the facing and cover scale
    /// passes build these, and only the continuous layout reads them.
    /// </summary>
    private int _LeftColumnWidth;
    private int _RightColumnWidth;
    private int _FirstVisiblePageIndex;
    /// <summary>
    /// Set by GoToPage only when updateScrollBar is true.
    /// </summary>
    private int _StartingPageIndex;

    /// <summary>
    /// Top of each page's row. Both pages of a row hold the same value, so a row's top can be read
    /// through either of its pages.
    /// </summary>
    private int[] _PageVerticalPositions;

    /// <summary>
    /// Widest scaled page plus two borders. Set by the one-page-a-row passes, SetScale and
    /// ApplyZoomToPages.
    /// </summary>
    private int _MaxPageWidth;
    /// <summary>
    /// Positions after the last scroll, as clamped by the layout method.
    /// </summary>
    private int _VerticalOffset;
    private int _HorizontalOffset;
    /// <summary>
    /// Gap below every row, also counted once more at the end of _PageHeightSum. In single-page
    /// view half of it serves as the top margin.
    /// </summary>
    private int _VerticalSpace;
    /// <summary>
    /// Gap between the two pages of a row.
    /// </summary>
    private int _HorizontalSpace;

    private ViewState _ViewState;
    /// <summary>
    /// Arguments of the last ViewChanged raise.
    /// </summary>
    private ViewChangeArgs _ViewChangeArgs;

    private PdfDocument _PdfDocument;

    private PageRenderer _PageRenderer;

    /// <summary>
    /// Only Width and Height are read: they are the viewport that every layout clips against.
    /// </summary>
    private System.Drawing.Rectangle _ClientRectangle;

    /// <summary>
    /// Left or only page of the first visible row.
    /// </summary>
    private int _CurrentPageIndex;
    /// <summary>
    /// Right page of that row, or -1 when the row has one page.
    /// </summary>
    private int _SecondPageIndex;
    /// <summary>
    /// Highest page index placed by the last layout.
    /// </summary>
    private int _LastVisiblePageIndex;
    private int _PreviousPageIndex;

    /// <summary>
    /// Distance of the view top below the current page's top, as a fraction of that page's height,
    /// taken before any clamping. Being 50 into a 200 high page gives 0.25.
    /// </summary>
    private float _PageToViewRatio;
    private float _PageHorizontalToVerticalOffset;

    /// <summary>
    /// Margin left and right of a row. Every row width counts it twice.
    /// </summary>
    private int _HorizontalBorder;
    private int _VerticalBorder;
    private bool _IsCheckMiddlePage;
    private int _MiddleMouseYPosition;
    private int _MiddlePageNumberPosition;
    private float _ZoomFactor;
    private Zoom _Zoom;
    private Orientation _Orientation;
    private PageDisplayMode _PageDisplayMode;

    /// <summary>
    /// Reads the page sizes of document, rounded to whole pixels, and lays the pages out one a row
    /// at scale 1.
    /// </summary>
    internal PageLayout(PdfDocument document, Rectangle clientRectangle) {
        // The document is read only here: page sizes are copied into the arrays, and later layout
        // never asks the document again.
        _PdfDocument = document;
        _ClientRectangle = clientRectangle;
        _PageCount = document.PageCount;
        _PageSizes = new int[_PageCount];
        _PageHeights = new int[_PageCount];
        _OriginalPageSizes = new int[_PageCount];
        _OriginalPageHeights = new int[_PageCount];
        _PageVerticalPositions = new int[_PageCount];
        for (int index = 0; index < _PageCount; index++) {
            _OriginalPageSizes[index] = (int)Math.Round(document.GetPageWidth(index));
            _OriginalPageHeights[index] = (int)Math.Round(document.GetPageHeight(index));
        }
        _PageRectangles = new ArrayList();
        _HorizontalBorder = 10;
        _HorizontalSpace = 10;
        _VerticalSpace = 10;
        SetScaleInternal(1);
    }

    /// <summary>
    /// The accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
    /// calls do not lose each other's delegate combination.
    /// </summary>
    internal event ViewChangedHandler ViewChanged {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            _ScrollViewportPositionEventHandler = _ScrollViewportPositionEventHandler + value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            _ScrollViewportPositionEventHandler = _ScrollViewportPositionEventHandler - value;
        }
    }

    /// <summary>
    /// The delegate is copied to a local first, so a handler removed on another thread between the
    /// null check and the call cannot leave a null to invoke.
    /// </summary>
    private protected void OnViewChanged(object sender, ViewChangeArgs args) {
        ViewChangedHandler handler = _ScrollViewportPositionEventHandler;
        if (handler != null) {
            handler(sender, args);
        }
    }

    /// <summary>
    /// Stores the arguments before raising, so _ViewChangeArgs holds what handlers last received.
    /// pagesPerRow is 1 in single-page view and 2 in every side-by-side mode.
    /// </summary>
    private void UpdateVisibleArea(int rowHeight, int verticalPosition, int rowWidth, bool isCoverMode, int pagesPerRow) {
        _ViewChangeArgs = new ViewChangeArgs(rowHeight, verticalPosition, rowWidth, isCoverMode, pagesPerRow);
        OnViewChanged(this, _ViewChangeArgs);
    }

    internal long LastScrollTime {
        get {
            return _LastScrollTime;
        }
    }
    /// <summary>
    /// Returns the live array, not a copy. The next scale or zoom pass rewrites the values callers
    /// hold.
    /// </summary>
    internal int[] PageSizes {
        get {
            return _PageSizes;
        }
    }
    internal int[] PageHeights {
        get {
            return _PageHeights;
        }
    }

    /// <summary>
    /// The same list object is cleared and refilled on every scroll.
    /// </summary>
    internal ArrayList PageRectangles {
        get {
            return _PageRectangles;
        }
    }
    internal int[] PageVerticalPositions {
        get {
            return _PageVerticalPositions;
        }
    }
    internal int CurrentPageIndex {
        get {
            return _CurrentPageIndex;
        }
        set {
            this._CurrentPageIndex = value;
        }
    }
    internal float PageToViewRatio {
        get {
            return _PageToViewRatio;
        }
    }
    internal float ZoomFactor {
        get {
            return _ZoomFactor;
        }
        set {
            this._ZoomFactor = value;
        }
    }

    internal int[] OriginalPageSizes {
        get {
            return _OriginalPageSizes;
        }
    }
    internal int[] OriginalPageHeights {
        get {
            return _OriginalPageHeights;
        }
    }
    /// <summary>
    /// The setter only stores the value. SetZoom is what recomputes the page sizes.
    /// </summary>
    internal Zoom Zoom {
        get {
            return _Zoom;
        }
        set {
            this._Zoom = value;
        }
    }
    internal Orientation Orientation {
        get {
            return _Orientation;
        }
        set {
            this._Orientation = value;
        }
    }
    /// <summary>
    /// The setter only stores the mode. The arrays keep the previous mode's row layout until
    /// ApplyScale runs again.
    /// </summary>
    internal PageDisplayMode PageDisplayMode {
        get {
            return _PageDisplayMode;
        }
        set {
            this._PageDisplayMode = value;
        }
    }

    /// <summary>
    /// Rebuilds sizes and row positions for the current display mode. Call it after changing the
    /// mode or the scale and before the next scroll.
    /// </summary>
    internal void ApplyScale(float scale) {
        this.SetScaleInternal(scale);
    }

    /// <summary>
    /// Gives each page its own fit factor and stacks the pages one a row whatever the display mode;
    /// Scale is left unchanged.
    /// </summary>
    internal void SetZoom(Zoom zoom) {
        this.SetZoomLevelInternal(zoom);
    }

    /// <summary>
    /// Each pass writes _PageSizes, _PageHeights, _PageVerticalPositions and _PageHeightSum. Only
    /// the facing and cover passes also set the column widths the continuous layouts need. A mode
    /// outside these cases leaves the arrays as they were.
    /// </summary>
    private void SetScaleInternal(float scale) {
        Scale = scale;
        switch (_PageDisplayMode) {
            case PageDisplayMode.SinglePage:
                SetScale(scale);
                break;
            case PageDisplayMode.FacingPage:
            case PageDisplayMode.FacingPageContinuous:
                SetFacingScale(scale);
                break;
            case PageDisplayMode.CoverFacingPage:
            case PageDisplayMode.CoverFacingPageContinuous:
                SetCoverScale(scale);
                break;
        }
    }

    private void SetZoomLevelInternal(Zoom zoom) {
        _Zoom = zoom;
        ApplyZoomToPages(zoom);
    }

    /// <summary>
    /// The factor that makes the page and a border on each side fill the client width, and for
    /// FitPage also the page and one _VerticalSpace fit the client height.
    /// </summary>
    private float CalculateZoom(int pageIndex, Zoom zoom) {
        float widthZoom = (float)(_ClientRectangle.Width - _HorizontalBorder * 2) / (float)_OriginalPageSizes[pageIndex];
        // Example: a 600 wide and 800 high page in a 620 by 410 client gives widthZoom (620 - 20)
        // / 600 = 1 and heightZoom (410 - 10) / 800 = 0.5. FitPage returns 0.5, and any other zoom
        // returns 1.
        if (zoom == Zoom.FitPage) {
            float heightZoom = (float)(_ClientRectangle.Height - _VerticalSpace) / (float)_OriginalPageHeights[pageIndex];
            return Math.Min(widthZoom, heightZoom);
        }
        return widthZoom;
    }

    internal void MarkUpdateTime() {
        // Ticks count 100 nanosecond steps of local time.
        _LastScrollTime = DateTime.Now.Ticks;
    }

    internal void ScrollTo(int horizontalValue, int verticalValue, bool isVerticalChanged) {
        this.SetScrollPositionInternal(horizontalValue, verticalValue, isVerticalChanged);
    }

    /// <summary>
    /// Lays out the row at the position for the display mode and keeps the clamped offsets. Only a
    /// vertical change counts as a scroll for LastScrollTime.
    /// </summary>
    private void SetScrollPositionInternal(int horizontalPosition, int verticalPosition, bool isVerticalChanged) {
        switch (_PageDisplayMode) {
            case PageDisplayMode.SinglePage:
                CalculateSinglePageLayout(ref horizontalPosition, ref verticalPosition);
                break;
            case PageDisplayMode.FacingPage:
                CalculateFacingPageLayout(ref horizontalPosition, ref verticalPosition);
                break;
            case PageDisplayMode.CoverFacingPage:
                CalculateCoverFacingPageLayout(ref horizontalPosition, ref verticalPosition);
                break;
            case PageDisplayMode.FacingPageContinuous:
                CalculateContinuousPageLayout(ref horizontalPosition, ref verticalPosition, false);
                break;
            case PageDisplayMode.CoverFacingPageContinuous:
                CalculateContinuousPageLayout(ref horizontalPosition, ref verticalPosition, true);
                break;
        }
        // Written after the layout call, so they hold the clamped values passed back by reference.
        _HorizontalOffset = horizontalPosition;
        _VerticalOffset = verticalPosition;
        if (isVerticalChanged) {
            MarkUpdateTime();
        }
    }

    /// <summary>
    /// Lowers Scale in steps of 0.001 until Scale times contentSize is no larger than viewerSize;
    /// from 1 with 1000 in 900 that takes about 100 steps to 0.9. A Scale that already fits is left
    /// alone. Only the field changes; ApplyScale(Scale) rebuilds the layout.
    /// </summary>
    internal void FitScale(int contentSize, int viewerSize) {
        float scaledSize = contentSize;
        double availableSize = (float)viewerSize;
        while ((double)Scale * (double)scaledSize > availableSize) {
            Scale = Scale - 0.001f;
        }
    }

    /// <summary>
    /// True when the page is the left or only page of its row. In facing view page 1 pairs with 0
    /// and gives false. In cover view page 2 pairs with 1 and gives false. Page 0, and every page
    /// in single-page view, gives true.
    /// </summary>
    internal bool CanShowPage(int pageIndex) {
        int partnerPageIndex = GetRowPartnerPageIndex(pageIndex);
        if ((partnerPageIndex != -1) && (pageIndex >= partnerPageIndex)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clamps pageIndex into 0 to _PageCount - 1, then scrolls to the left edge at the top of that
    /// page's row. A jump does not count as a scroll for LastScrollTime.
    /// </summary>
    internal void GoToPage(int pageIndex, bool updateScrollBar) {
        if (pageIndex < 0) {
            pageIndex = 0;
        }
        int lastPageIndex = _PageCount - 1;
        if (pageIndex > lastPageIndex) {
            pageIndex = lastPageIndex;
        }

        Point pageOrigin = GetPageOrigin(pageIndex);
        SetScrollPositionInternal(pageOrigin.X, pageOrigin.Y, false);

        if (updateScrollBar) {
            _StartingPageIndex = pageIndex;
        }
    }

    internal void GoToLastPage() {
        GoToPage(_PageCount - 1, true);
    }

    internal void GoToFirstPage() {
        GoToPage(0, true);
    }

    /// <summary>
    /// Returns the row top plus the page height plus one _VerticalSpace. When the page shares a row
    /// with the index from GetRowPartnerPageIndex, the taller of the two heights is used, so
    /// both pages end on the same bottom.
    /// </summary>
    internal int GetPageBottom(int pageIndex) {
        int partnerPageIndex = GetRowPartnerPageIndex(pageIndex);
        int pageBottom;
        if (partnerPageIndex == -1) {
            pageBottom = _PageHeights[pageIndex] + _VerticalSpace + _PageVerticalPositions[pageIndex];
        }
        else {
            // Example: facing pages 4 and 5 at row top 620 with heights 300 and 320 and a space of
            // 10 both give 620 + 320 + 10 = 950.
            int rowBottom = _PageVerticalPositions[pageIndex] + Math.Max(_PageHeights[pageIndex], _PageHeights[partnerPageIndex]);

            pageBottom = _VerticalSpace + rowBottom;
        }
        return pageBottom;
    }

    /// <summary>
    /// The other page of pageIndex's row, or -1 when the page is alone in its row.
    /// </summary>
    private int GetRowPartnerPageIndex(int pageIndex) {
        int otherPageIndex = -1;
        switch (_PageDisplayMode) {
            case PageDisplayMode.FacingPage:
            case PageDisplayMode.FacingPageContinuous:
                // XOR with 1 pairs 0 with 1, 2 with 3, and so on.
                otherPageIndex = pageIndex ^ 1;
                break;
            case PageDisplayMode.CoverFacingPage:
            case PageDisplayMode.CoverFacingPageContinuous:
                // Cover rows are (1,2), (3,4) and so on; page 0 keeps -1.
                if (pageIndex % 2 == 1) {
                    otherPageIndex = pageIndex + 1;
                }
                else if (pageIndex > 0) {
                    otherPageIndex = pageIndex - 1;
                }
                break;
        }
        // A last page with no partner gets _PageCount here, which is not a page, so it is turned
        // into -1.
        if (otherPageIndex >= _PageCount) {
            otherPageIndex = -1;
        }
        return otherPageIndex;
    }

    private Point GetPageOrigin(int pageIndex) {
        // X is always 0, so moving to a page also scrolls to the left edge.
        return new Point(0, _PageVerticalPositions[pageIndex]);
    }

    /// <summary>
    /// Same stacking as SetScale, but each page gets its own factor from CalculateZoom. With any
    /// zoom other than FitPage, every page comes out about as wide as the client minus two borders.
    /// </summary>
    private void ApplyZoomToPages(Zoom zoom) {
        float pageZoom = this.CalculateZoom(0, zoom);
        _PageSizes[0] = (int)((double)_OriginalPageSizes[0] * pageZoom);
        _PageHeights[0] = (int)((double)_OriginalPageHeights[0] * pageZoom);
        _PageVerticalPositions[0] = 0;
        _MaxPageWidth = _HorizontalBorder * 2 + _PageSizes[0];
        for (int index = 1; index < _PageCount; index++) {
            pageZoom = this.CalculateZoom(index, zoom);
            _PageSizes[index] = (int)((double)_OriginalPageSizes[index] * pageZoom);
            _PageHeights[index] = (int)((double)_OriginalPageHeights[index] * pageZoom);
            _MaxPageWidth = System.Math.Max(_MaxPageWidth, (_HorizontalBorder * 2 + _PageSizes[index]));
            // Row top = previous row top + previous page height + one _VerticalSpace.
            _PageVerticalPositions[index] = _PageHeights[index - 1] + _PageVerticalPositions[index - 1] + _VerticalSpace;
        }

        int lastPageIndex = _PageCount - 1;
        _PageHeightSum = _PageVerticalPositions[lastPageIndex] + _PageHeights[lastPageIndex] + _VerticalSpace;
    }

    /// <summary>
    /// Example: heights 100 and 200 at scale 1 with a space of 10 give tops 0 and 110 and
    /// _PageHeightSum 110 + 200 + 10 = 320.
    /// </summary>
    private void SetScale(float scale) {
        _PageSizes[0] = (int)((double)_OriginalPageSizes[0] * scale);
        _PageHeights[0] = (int)((double)_OriginalPageHeights[0] * scale);
        _PageVerticalPositions[0] = 0;
        _MaxPageWidth = _HorizontalBorder * 2 + _PageSizes[0];

        for (int scaleIndex = 1; scaleIndex < _PageCount; scaleIndex++) {
            _PageSizes[scaleIndex] = (int)((double)_OriginalPageSizes[scaleIndex] * scale);
            _PageHeights[scaleIndex] = (int)((double)_OriginalPageHeights[scaleIndex] * scale);
            _MaxPageWidth = Math.Max(_MaxPageWidth, _HorizontalBorder * 2 + _PageSizes[scaleIndex]);
            _PageVerticalPositions[scaleIndex] = _PageHeights[scaleIndex - 1] + _PageVerticalPositions[scaleIndex - 1] + _VerticalSpace;
        }

        int lastPageIndex = _PageCount - 1;
        _PageHeightSum = _PageVerticalPositions[lastPageIndex] + _PageHeights[lastPageIndex] + _VerticalSpace;
    }

    /// <summary>
    /// Pairs (0,1), (2,3) and so on share a row top. Even pages form the left column and odd pages
    /// the right. Pages 0 and 1 are set before the loop so the loop can read them as the previous
    /// pair.
    /// </summary>
    private void SetFacingScale(float scale) {
        _PageSizes[0] = (int)((double)_OriginalPageSizes[0] * scale);
        _PageHeights[0] = (int)((double)_OriginalPageHeights[0] * scale);
        _PageVerticalPositions[0] = 0;
        _LeftColumnWidth = _PageSizes[0];
        if (_PageCount > 1) {
            _PageSizes[1] = (int)((double)_OriginalPageSizes[1] * scale);
            _PageHeights[1] = (int)((double)_OriginalPageHeights[1] * scale);
            _PageVerticalPositions[1] = 0;
            _RightColumnWidth = _PageSizes[1];
        }

        // Each pair starts one _VerticalSpace below the taller page of the previous pair.
        // leftPageIndex - 2 and leftPageIndex - 1 are that previous pair.
        for (int leftPageIndex = 2; leftPageIndex + 1 < _PageCount; leftPageIndex += 2) {
            _PageSizes[leftPageIndex + 1] = (int)((double)_OriginalPageSizes[leftPageIndex + 1] * scale);
            _PageHeights[leftPageIndex + 1] = (int)((double)_OriginalPageHeights[leftPageIndex + 1] * scale);
            _PageSizes[leftPageIndex] = (int)((double)_OriginalPageSizes[leftPageIndex] * scale);
            _PageHeights[leftPageIndex] = (int)((double)_OriginalPageHeights[leftPageIndex] * scale);
            _LeftColumnWidth = Math.Max(_LeftColumnWidth, _PageSizes[leftPageIndex]);
            _RightColumnWidth = Math.Max(_RightColumnWidth, _PageSizes[leftPageIndex + 1]);
            int index = leftPageIndex - 1;
            _PageVerticalPositions[leftPageIndex] = _VerticalSpace + _PageVerticalPositions[index] + Math.Max(_PageHeights[index - 1], _PageHeights[index]);
            _PageVerticalPositions[leftPageIndex + 1] = _PageVerticalPositions[leftPageIndex];
        }

        // An odd count leaves the last page alone in the left column, one space below the taller
        // page of the last pair. With a single page there is no pair, and the total is that page
        // plus one space.
        int pageCount = _PageCount;
        if (pageCount % 2 == 1) {
            if (pageCount > 1) {
                int lastPageIndex = pageCount - 1;
                _PageSizes[lastPageIndex] = (int)((double)_OriginalPageSizes[lastPageIndex] * scale);
                _PageHeights[lastPageIndex] = (int)((double)_OriginalPageHeights[lastPageIndex] * scale);
                _LeftColumnWidth = Math.Max(_LeftColumnWidth, _PageSizes[lastPageIndex]);
                _PageVerticalPositions[lastPageIndex] = _VerticalSpace + _PageVerticalPositions[pageCount - 2] + Math.Max(_PageHeights[pageCount - 3], _PageHeights[pageCount - 2]);
            }
            int bottomPageIndex = _PageCount - 1;
            _PageHeightSum = _PageVerticalPositions[bottomPageIndex] + _PageHeights[bottomPageIndex] + _VerticalSpace;
        }
        else {
            // An even count ends on a pair, so the total runs to the taller of the last two pages.
            _PageHeightSum = _VerticalSpace + _PageVerticalPositions[_PageCount - 1] + Math.Max(_PageHeights[pageCount - 1], _PageHeights[pageCount - 2]);
        }

        // Done after all maxima are taken, so each column counts its border once.
        _LeftColumnWidth = _LeftColumnWidth + _HorizontalBorder;
        _RightColumnWidth = _RightColumnWidth + _HorizontalBorder;
    }

    /// <summary>
    /// Page 0 stands alone in the first row, followed by pairs (1,2), (3,4) and so on. Odd pages
    /// fill the left column and even pages the right.
    /// </summary>
    private void SetCoverScale(float scale) {
        _PageSizes[0] = (int)((double)_OriginalPageSizes[0] * scale);
        _PageHeights[0] = (int)((double)_OriginalPageHeights[0] * scale);
        _PageVerticalPositions[0] = 0;
        _PageHeightSum = _PageHeights[0] + _VerticalSpace;
        // Each column starts at half of page 0's width less the gap, so the cover spans both
        // columns. A 410 wide cover with a gap of 10 gives columns of 200, and 200 + 10 + 200 =
        // 410.
        _LeftColumnWidth = (_PageSizes[0] - _HorizontalSpace) / 2;
        _RightColumnWidth = (_PageSizes[0] - _HorizontalSpace) / 2;

        for (int evenPageIndex = 2; evenPageIndex < _PageCount; evenPageIndex += 2) {
            _PageSizes[evenPageIndex] = (int)((double)_OriginalPageSizes[evenPageIndex] * scale);
            _PageHeights[evenPageIndex] = (int)((double)_OriginalPageHeights[evenPageIndex] * scale);
            _PageSizes[evenPageIndex - 1] = (int)((double)_OriginalPageSizes[evenPageIndex - 1] * scale);
            _PageHeights[evenPageIndex - 1] = (int)((double)_OriginalPageHeights[evenPageIndex - 1] * scale);
            _LeftColumnWidth = Math.Max(_LeftColumnWidth, _PageSizes[evenPageIndex - 1]);
            _RightColumnWidth = Math.Max(_RightColumnWidth, _PageSizes[evenPageIndex]);
            if (evenPageIndex == 2) {
                // The first pair sits one space below the cover.
                _PageVerticalPositions[1] = _PageHeights[0] + _VerticalSpace;
            }
            else {
                int index = evenPageIndex - 2;
                // Later pairs sit one space below the taller page of the previous pair, which is
                // evenPageIndex - 3 and evenPageIndex - 2.
                _PageVerticalPositions[evenPageIndex - 1] = _VerticalSpace + _PageVerticalPositions[index] + Math.Max(_PageHeights[evenPageIndex - 3], _PageHeights[index]);
            }
            _PageVerticalPositions[evenPageIndex] = _PageVerticalPositions[evenPageIndex - 1];
        }

        int pageCount = _PageCount;
        // An even count leaves the last page, which has an odd index, alone in the left column.
        // Example: four pages 100 high with a space of 10 give tops 0, 110, 110 and 220, and a
        // _PageHeightSum of 330.
        if (pageCount % 2 == 0 && pageCount > 1) {
            int lastPageIndex = pageCount - 1;
            _PageSizes[lastPageIndex] = (int)((double)_OriginalPageSizes[lastPageIndex] * scale);
            _PageHeights[lastPageIndex] = (int)((double)_OriginalPageHeights[lastPageIndex] * scale);
            _LeftColumnWidth = Math.Max(_LeftColumnWidth, _PageSizes[_PageCount - 1]);
            if (pageCount == 2) {
                _PageVerticalPositions[1] = _PageHeights[0] + _VerticalSpace;
            }
            else {
                _PageVerticalPositions[pageCount - 1] = _VerticalSpace + _PageVerticalPositions[pageCount - 3] + Math.Max(_PageHeights[pageCount - 3], _PageHeights[pageCount - 2]);
            }
        }

        // With one page the total set right after page 0 stands.
        if (pageCount != 1) {
            if (pageCount % 2 == 0) {
                int bottomPageIndex = pageCount - 1;
                _PageHeightSum = _PageVerticalPositions[bottomPageIndex] + _PageHeights[bottomPageIndex] + _VerticalSpace;
            }
            else {
                _PageHeightSum = _VerticalSpace + _PageVerticalPositions[_PageCount - 1] + Math.Max(_PageHeights[pageCount - 1], _PageHeights[pageCount - 2]);
            }
        }

        _LeftColumnWidth = _LeftColumnWidth + _HorizontalBorder;
        _RightColumnWidth = _RightColumnWidth + _HorizontalBorder;
    }

    private void CalculateSinglePageLayout(ref int horizontalPosition, ref int verticalPosition) {
        // Picks the last page whose top is at or above verticalPosition. When no top lies below
        // the position, the -1 stays and selects the last page.
        int pageIndex = -1;
        for (int index = 0; index < _PageCount; index++) {
            if (verticalPosition < _PageVerticalPositions[index]) {
                pageIndex = index - 1;
                break;
            }
        }
        if (pageIndex == -1) {
            pageIndex = _PageCount - 1;
        }

        // Horizontal scrolling stops when the right border reaches the client's right edge.
        int maxHorizontalPosition = Math.Max(_PageSizes[pageIndex] + _HorizontalBorder * 2 - _ClientRectangle.Width, 0);
        if (horizontalPosition > maxHorizontalPosition) {
            horizontalPosition = maxHorizontalPosition;
        }
        int pageVerticalPosition = verticalPosition - _PageVerticalPositions[pageIndex];
        this._PageToViewRatio = (float)pageVerticalPosition / (float)_PageHeights[pageIndex];

        int viewRight = _ClientRectangle.Width + horizontalPosition;
        int pageWidth = _PageSizes[pageIndex];
        int sourceX;
        int width;
        int destinationX;
        // Example: a page 800 wide with a border of 10 in a 500 wide client allows positions up to
        // 320. At 5 the page is drawn from x 5 with width min(505 - 10, 800) = 495. At 100 it is
        // drawn from source x 90 at x 0, with width 710 cut to 500.
        if (_HorizontalBorder * 2 + pageWidth <= _ClientRectangle.Width) {
            sourceX = 0;
            width = pageWidth;
            destinationX = (_ClientRectangle.Width - pageWidth) / 2;
        }
        else if (horizontalPosition <= _HorizontalBorder) {
            sourceX = 0;
            width = Math.Min(viewRight - _HorizontalBorder, pageWidth);
            destinationX = _HorizontalBorder - horizontalPosition;
        }
        else {
            sourceX = horizontalPosition - _HorizontalBorder;
            width = pageWidth - sourceX;
            if (width > _ClientRectangle.Width) {
                width = _ClientRectangle.Width;
            }
            destinationX = 0;
        }

        // The view may go down only until the space below the page meets the client bottom. The
        // clamped position is passed back to the caller.
        int maxPageVerticalPosition = Math.Max(_VerticalSpace + _PageHeights[pageIndex] - _ClientRectangle.Height, 0);
        if (pageVerticalPosition > maxPageVerticalPosition) {
            pageVerticalPosition = maxPageVerticalPosition;
            verticalPosition = _PageVerticalPositions[pageIndex] + maxPageVerticalPosition;
        }
        int destinationY = _VerticalSpace / 2;
        int viewBottom = _ClientRectangle.Height + pageVerticalPosition;
        int pageHeight = _PageHeights[pageIndex];
        int sourceY;
        int height;
        // A page that fits together with its space is centered, and the position snaps to the page
        // top, so it cannot scroll.
        if (_VerticalSpace + pageHeight <= _ClientRectangle.Height) {
            destinationY = (_ClientRectangle.Height - pageHeight) / 2;
            sourceY = 0;
            height = pageHeight;
            verticalPosition = _PageVerticalPositions[pageIndex];
        }
        else if (pageVerticalPosition <= destinationY) {
            sourceY = 0;
            height = viewBottom - destinationY;
            destinationY = destinationY - pageVerticalPosition;
            if (height > pageHeight) {
                height = pageHeight;
            }
        }
        else {
            sourceY = pageVerticalPosition - destinationY;
            height = pageHeight - sourceY;
            destinationY = 0;
            if (height > _ClientRectangle.Height) {
                height = _ClientRectangle.Height;
            }
        }

        _PageRectangles.Clear();
        if (width > 0 && height > 0) {
            // Derived from the widths, so it matches the factor the scale or zoom pass applied to
            // this page, truncation included.
            float pageScale = (float)_PageSizes[pageIndex] / (float)_OriginalPageSizes[pageIndex];
            _PageRectangles.Add(new PageLayoutItem(pageIndex, new Point(sourceX, sourceY), new Point(destinationX, destinationY), new Size(width, height), pageScale));
        }
        _CurrentPageIndex = pageIndex;
        _LastVisiblePageIndex = pageIndex;
        _SecondPageIndex = -1;
        // The row width counts both borders. This mode reports one page a row and no cover.
        this.UpdateVisibleArea(_PageHeights[pageIndex] + _VerticalSpace, verticalPosition, _HorizontalBorder * 2 + _PageSizes[pageIndex], false, 1);
    }

    private void CalculateFacingPageLayout(ref int horizontalPosition, ref int verticalPosition) {
        bool leftVisible = true;
        bool rightVisible = true;
        int leftPageIndex = -1;
        int rightPageIndex = -1;
        int leftSourceX = 0;
        int rightSourceX = 0;
        int leftWidth = 0;
        int rightWidth = 0;
        int leftSourceY = 0;
        int rightSourceY = 0;
        int leftHeight = 0;
        int rightHeight = 0;
        int destinationX = 0;
        int leftDestinationY = 0;
        int rightDestinationY = 0;

        this.FindFacingRow(ref leftVisible, ref rightVisible, ref leftPageIndex, ref rightPageIndex, verticalPosition);
        // The ratio is measured against the left page of the row found.
        this._PageToViewRatio = (float)(verticalPosition - _PageVerticalPositions[leftPageIndex]) / (float)_PageHeights[leftPageIndex];

        int rowWidth;
        int rowHeight;
        if (rightPageIndex != -1) {
            rowWidth = _HorizontalBorder * 2 + (_PageSizes[rightPageIndex] + _PageSizes[leftPageIndex]) + _HorizontalSpace;
            rowHeight = Math.Max(_PageHeights[leftPageIndex], _PageHeights[rightPageIndex]) + _VerticalSpace;
        }
        else {
            // A lone last page gets a row twice its own width plus the gap, as if the empty right
            // slot were as wide as the page.
            rowWidth = (_PageSizes[leftPageIndex] + _HorizontalBorder) * 2 + _HorizontalSpace;
            rowHeight = _PageHeights[leftPageIndex] + _VerticalSpace;
        }

        // The flags go in right first to match the helpers' parameter order. The helpers only ever
        // clear them.
        this.CalculateHorizontalPairBorders(ref rightVisible, ref leftVisible, ref leftSourceX, ref rightSourceX, ref leftWidth, ref rightWidth, _HorizontalSpace, leftPageIndex, rightPageIndex, ref horizontalPosition, ref destinationX, false, rowWidth);
        this.CalculateVerticalPairBorders(ref rightVisible, ref leftVisible, ref leftSourceY, ref rightSourceY, ref leftHeight, ref rightHeight, _VerticalSpace, leftPageIndex, rightPageIndex, ref verticalPosition, ref leftDestinationY, ref rightDestinationY);

        _PageRectangles.Clear();
        if (leftVisible) {
            if (leftWidth > 0 && leftHeight > 0) {
                float leftScale = (float)_PageSizes[leftPageIndex] / (float)_OriginalPageSizes[leftPageIndex];
                _PageRectangles.Add(new PageLayoutItem(leftPageIndex, new Point(leftSourceX, leftSourceY), new Point(destinationX, leftDestinationY), new Size(leftWidth, leftHeight), leftScale));
            }
        }
        if (rightVisible) {
            // The right page starts after the left page's visible width plus the gap, also when
            // the left page is scrolled out of view vertically.
            destinationX = _HorizontalSpace + leftWidth + destinationX;
            if (rightWidth > 0 && rightHeight > 0) {
                float rightScale = (float)_PageSizes[rightPageIndex] / (float)_OriginalPageSizes[rightPageIndex];
                _PageRectangles.Add(new PageLayoutItem(rightPageIndex, new Point(rightSourceX, rightSourceY), new Point(destinationX, rightDestinationY), new Size(rightWidth, rightHeight), rightScale));
            }
        }

        _CurrentPageIndex = leftPageIndex;
        _SecondPageIndex = rightPageIndex;
        _LastVisiblePageIndex = leftPageIndex;
        if (rightPageIndex != -1) {
            _LastVisiblePageIndex = rightPageIndex;
        }
        this.UpdateVisibleArea(rowHeight, verticalPosition, rowWidth, false, 2);
    }

    private void CalculateCoverFacingPageLayout(ref int horizontalPosition, ref int verticalPosition) {
        bool leftVisible = true;
        bool rightVisible = true;
        int leftPageIndex = -1;
        int rightPageIndex = -1;
        int leftSourceX = 0;
        int rightSourceX = 0;
        int leftWidth = 0;
        int rightWidth = 0;
        int leftSourceY = 0;
        int rightSourceY = 0;
        int leftHeight = 0;
        int rightHeight = 0;
        int destinationX = 0;
        int leftDestinationY = 0;
        int rightDestinationY = 0;

        this.FindCoverRow(ref leftVisible, ref rightVisible, ref leftPageIndex, ref rightPageIndex, verticalPosition);
        this._PageToViewRatio = (float)(verticalPosition - _PageVerticalPositions[leftPageIndex]) / (float)_PageHeights[leftPageIndex];

        int rowWidth;
        int rowHeight;
        // The cover row is page 0 with its two borders and no gap.
        if (leftPageIndex == 0) {
            rowWidth = _HorizontalBorder * 2 + _PageSizes[0];
            rowHeight = _PageHeights[0] + _VerticalSpace;
        }
        else if (rightPageIndex != -1) {
            rowWidth = _HorizontalBorder * 2 + (_PageSizes[rightPageIndex] + _PageSizes[leftPageIndex]) + _HorizontalSpace;
            rowHeight = Math.Max(_PageHeights[leftPageIndex], _PageHeights[rightPageIndex]) + _VerticalSpace;
        }
        else {
            rowWidth = (_PageSizes[leftPageIndex] + _HorizontalBorder) * 2 + _HorizontalSpace;
            rowHeight = _PageHeights[leftPageIndex] + _VerticalSpace;
        }

        this.CalculateHorizontalPairBorders(ref rightVisible, ref leftVisible, ref leftSourceX, ref rightSourceX, ref leftWidth, ref rightWidth, _HorizontalSpace, leftPageIndex, rightPageIndex, ref horizontalPosition, ref destinationX, true, rowWidth);
        this.CalculateVerticalPairBorders(ref rightVisible, ref leftVisible, ref leftSourceY, ref rightSourceY, ref leftHeight, ref rightHeight, _VerticalSpace, leftPageIndex, rightPageIndex, ref verticalPosition, ref leftDestinationY, ref rightDestinationY);

        _PageRectangles.Clear();
        if (leftVisible) {
            if (leftWidth > 0 && leftHeight > 0) {
                float leftScale = (float)_PageSizes[leftPageIndex] / (float)_OriginalPageSizes[leftPageIndex];
                _PageRectangles.Add(new PageLayoutItem(leftPageIndex, new Point(leftSourceX, leftSourceY), new Point(destinationX, leftDestinationY), new Size(leftWidth, leftHeight), leftScale));
            }
        }
        if (rightVisible) {
            // The gap is always added here, as in the non-cover layout.
            destinationX = _HorizontalSpace + leftWidth + destinationX;
            if (rightWidth > 0 && rightHeight > 0) {
                float rightScale = (float)_PageSizes[rightPageIndex] / (float)_OriginalPageSizes[rightPageIndex];
                _PageRectangles.Add(new PageLayoutItem(rightPageIndex, new Point(rightSourceX, rightSourceY), new Point(destinationX, rightDestinationY), new Size(rightWidth, rightHeight), rightScale));
            }
        }

        _LastVisiblePageIndex = leftPageIndex;
        if (rightPageIndex != -1) {
            _LastVisiblePageIndex = rightPageIndex;
        }
        _CurrentPageIndex = leftPageIndex;
        _SecondPageIndex = rightPageIndex;
        this.UpdateVisibleArea(rowHeight, verticalPosition, rowWidth, true, 2);
    }

    /// <summary>
    /// Continuous side-by-side layout. From the row at verticalPosition down to the client bottom,
    /// each row is clipped with the pages aligned in the columns and centered in the row height,
    /// and placed below the height the rows above used. A position past the document end is
    /// pulled back so the last row ends at the client bottom.
    /// </summary>
    private void CalculateContinuousPageLayout(ref int horizontalPosition, ref int verticalPosition, bool isCoverMode) {
        bool leftVisible = true;
        bool rightVisible = true;
        int leftPageIndex = -1;
        int rightPageIndex = -1;
        // Each column already holds its outer border.
        int rowWidth = _LeftColumnWidth + _HorizontalSpace + _RightColumnWidth;
        // A document shorter than the client gives 0, so it cannot scroll.
        int maxVerticalPosition = Math.Max(_PageHeightSum - _ClientRectangle.Height, 0);
        if (verticalPosition > maxVerticalPosition) {
            verticalPosition = maxVerticalPosition;
        }

        if (isCoverMode) {
            this.FindCoverRow(ref leftVisible, ref rightVisible, ref leftPageIndex, ref rightPageIndex, verticalPosition);
        }
        else {
            this.FindFacingRow(ref leftVisible, ref rightVisible, ref leftPageIndex, ref rightPageIndex, verticalPosition);
        }
        // The first row gives the ratio, the current and second page and the reported row height.
        this._PageToViewRatio = (float)(verticalPosition - _PageVerticalPositions[leftPageIndex]) / (float)_PageHeights[leftPageIndex];
        _CurrentPageIndex = leftPageIndex;
        _SecondPageIndex = rightPageIndex;
        // The reported row height is the first row's, even when more rows are drawn below it.
        int rowHeight = _PageHeights[leftPageIndex] + _VerticalSpace;
        if (rightPageIndex != -1) {
            rowHeight = Math.Max(_PageHeights[leftPageIndex], _PageHeights[rightPageIndex]) + _VerticalSpace;
        }

        _PageRectangles.Clear();
        int rowPosition = verticalPosition;
        int usedHeight = 0;
        // Each pass lays out one row against the height still free, so the loop ends when the
        // client is full or the pages run out.
        while (usedHeight < _ClientRectangle.Height && leftPageIndex < _PageCount) {
            int leftSourceX = 0;
            int rightSourceX = 0;
            int leftWidth = 0;
            int rightWidth = 0;
            int leftSourceY = 0;
            int rightSourceY = 0;
            int leftHeight = 0;
            int rightHeight = 0;
            int destinationX = 0;
            int leftDestinationY = 0;
            int rightDestinationY = 0;
            int leftBottomGap = 0;

            this.CalculateHorizontalColumnBorders(ref rightVisible, ref leftVisible, ref leftSourceX, ref rightSourceX, ref leftWidth, ref rightWidth, leftPageIndex, rightPageIndex, ref horizontalPosition, ref destinationX, isCoverMode, rowWidth);
            // The first row is cut at verticalPosition. Later rows start at their own top and so
            // are shown from the top.
            this.CalculateCenteredVerticalPairBorders(ref rightVisible, ref leftVisible, ref leftSourceY, ref rightSourceY, ref leftHeight, ref rightHeight, _VerticalSpace, leftPageIndex, rightPageIndex, rowPosition, _ClientRectangle.Height - usedHeight, ref leftDestinationY, ref rightDestinationY, ref leftBottomGap);

            if (leftVisible && leftWidth > 0 && leftHeight > 0) {
                float leftScale = (float)_PageSizes[leftPageIndex] / (float)_OriginalPageSizes[leftPageIndex];
                _PageRectangles.Add(new PageLayoutItem(leftPageIndex, new Point(leftSourceX, leftSourceY), new Point(destinationX, usedHeight + leftDestinationY), new Size(leftWidth, leftHeight), leftScale));
            }
            if (rightVisible) {
                destinationX = _HorizontalSpace + leftWidth + destinationX;
                if (rightWidth > 0 && rightHeight > 0) {
                    float rightScale = (float)_PageSizes[rightPageIndex] / (float)_OriginalPageSizes[rightPageIndex];
                    _PageRectangles.Add(new PageLayoutItem(rightPageIndex, new Point(rightSourceX, rightSourceY), new Point(destinationX, usedHeight + rightDestinationY), new Size(rightWidth, rightHeight), rightScale));
                }
            }

            _LastVisiblePageIndex = leftPageIndex;
            if (rightPageIndex != -1) {
                _LastVisiblePageIndex = rightPageIndex;
            }
            // The height a row uses is measured through its left page: that page's offset, its
            // visible height and the gap below it. The vertical helper sets these three so they
            // add up to the row's visible height.
            usedHeight = usedHeight + leftDestinationY + leftHeight + leftBottomGap;

            // The next row starts at the page after this row's last page, at its row top.
            leftPageIndex = _LastVisiblePageIndex + 1;
            // Rows after the first are consecutive pairs in both modes, because a cover row ends
            // at page 0 and the next row starts at page 1.
            rightPageIndex = leftPageIndex + 1 < _PageCount ? leftPageIndex + 1 : -1;
            // Reset because the helpers only clear the flags.
            leftVisible = true;
            rightVisible = rightPageIndex != -1;
            if (leftPageIndex < _PageCount) {
                rowPosition = _PageVerticalPositions[leftPageIndex];
            }
        }
        this.UpdateVisibleArea(rowHeight, verticalPosition, rowWidth, isCoverMode, 2);
    }

    /// <summary>
    /// Content x runs left border, left page, spacing, right page, right border. destinationX is
    /// returned as the left page's drawing x. Callers draw the right page at destinationX +
    /// leftWidth + spacing, so the branches that hide the left page choose destinationX so that sum
    /// lands in the right place.
    /// </summary>
    private void CalculateHorizontalPairBorders(ref bool rightVisible, ref bool leftVisible, ref int leftSourceX, ref int rightSourceX, ref int leftWidth, ref int rightWidth, int spacing, int leftPageIndex, int rightPageIndex, ref int horizontalPosition, ref int destinationX, bool isCoverMode, int rowWidth) {
        int leftPageEnd = _PageSizes[leftPageIndex] + _HorizontalBorder;
        int rightPageStart = leftPageEnd + spacing;
        int viewRight = _ClientRectangle.Width + horizontalPosition;
        int maxHorizontalPosition = Math.Max(rowWidth - _ClientRectangle.Width, 0);
        if (horizontalPosition > maxHorizontalPosition) {
            horizontalPosition = maxHorizontalPosition;
        }

        // The cover row is clipped like a single page, and the right slot is hidden.
        if (isCoverMode && leftPageIndex == 0) {
            rightVisible = false;
            if (rowWidth < _ClientRectangle.Width) {
                leftSourceX = 0;
                leftWidth = _PageSizes[0];
                destinationX = (_ClientRectangle.Width - _PageSizes[0]) / 2;
            }
            else if (horizontalPosition <= _HorizontalBorder) {
                leftSourceX = 0;
                leftWidth = Math.Min(viewRight - _HorizontalBorder, _PageSizes[0]);
                destinationX = _HorizontalBorder - horizontalPosition;
            }
            else {
                leftSourceX = horizontalPosition - _HorizontalBorder;
                leftWidth = _PageSizes[0] - leftSourceX;
                if (leftWidth > _ClientRectangle.Width) {
                    leftWidth = _ClientRectangle.Width;
                }
                destinationX = 0;
            }
        }
        else if (rowWidth < _ClientRectangle.Width) {
            leftSourceX = 0;
            leftWidth = _PageSizes[leftPageIndex];
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = _PageSizes[rightPageIndex];
            }
            destinationX = _HorizontalBorder + (_ClientRectangle.Width - rowWidth) / 2;
        }
        else if (viewRight <= rightPageStart) {
            rightVisible = false;
            if (horizontalPosition <= _HorizontalBorder) {
                leftSourceX = 0;
                leftWidth = Math.Min(viewRight - _HorizontalBorder, _PageSizes[leftPageIndex]);
                destinationX = _HorizontalBorder - horizontalPosition;
            }
            else {
                leftSourceX = horizontalPosition - _HorizontalBorder;
                leftWidth = _PageSizes[leftPageIndex] - leftSourceX;
                destinationX = 0;
                if (leftWidth > _ClientRectangle.Width) {
                    leftWidth = _ClientRectangle.Width;
                }
            }
        }
        else if (horizontalPosition > leftPageEnd && rightPageIndex != -1) {
            leftWidth = 0;
            if (horizontalPosition > _PageSizes[rightPageIndex] + rightPageStart) {
                rightVisible = false;
                rightWidth = 0;
                // Past the right page as well, nothing is drawn.
                destinationX = _ClientRectangle.Width;
            }
            else if (horizontalPosition <= rightPageStart) {
                rightSourceX = 0;
                rightWidth = viewRight - rightPageStart;
                // In the gap: with leftPageEnd 410, spacing 10 and position 415, destinationX is
                // -5 and the right page is drawn at -5 + 0 + 10 = 5, which is 420 - 415.
                destinationX = leftPageEnd - horizontalPosition;
                if (rightWidth > _PageSizes[rightPageIndex]) {
                    rightWidth = _PageSizes[rightPageIndex];
                }
            }
            else {
                rightSourceX = horizontalPosition - rightPageStart;
                rightWidth = _PageSizes[rightPageIndex] - rightSourceX;
                // -spacing cancels the gap the caller adds, putting the right page's cut edge at x
                // 0.
                destinationX = -spacing;
                if (rightWidth > _ClientRectangle.Width) {
                    rightWidth = _ClientRectangle.Width;
                }
            }
        }
        else if (horizontalPosition > _HorizontalBorder) {
            leftSourceX = horizontalPosition - _HorizontalBorder;
            leftWidth = _PageSizes[leftPageIndex] - leftSourceX;
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = Math.Min(viewRight - rightPageStart, _PageSizes[rightPageIndex]);
            }
            destinationX = 0;
        }
        else {
            // The view top left lies in the left border, so the whole left page is drawn from
            // border - position.
            destinationX = _HorizontalBorder - horizontalPosition;
            leftSourceX = 0;
            leftWidth = _PageSizes[leftPageIndex];
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = Math.Min(viewRight - rightPageStart, _PageSizes[rightPageIndex]);
            }
        }
    }

    /// <summary>
    /// In this column layout, left pages are right-aligned in the left column, starting at
    /// _LeftColumnWidth minus their width. Right pages start at _LeftColumnWidth +
    /// _HorizontalSpace, so pages of different widths still keep one gap between the columns.
    /// Example: a column of 410 and a left page of 380 give a start of 30, an end of 410 and a
    /// right start of 420.
    /// </summary>
    private void CalculateHorizontalColumnBorders(ref bool rightVisible, ref bool leftVisible, ref int leftSourceX, ref int rightSourceX, ref int leftWidth, ref int rightWidth, int leftPageIndex, int rightPageIndex, ref int horizontalPosition, ref int destinationX, bool isCoverMode, int rowWidth) {
        int leftPageStart = _LeftColumnWidth - _PageSizes[leftPageIndex];
        destinationX = leftPageStart;
        int leftPageEnd = _PageSizes[leftPageIndex] + leftPageStart;
        int rightPageStart = _HorizontalSpace + leftPageEnd;
        int viewRight = _ClientRectangle.Width + horizontalPosition;
        int maxHorizontalPosition = Math.Max(rowWidth - _ClientRectangle.Width, 0);
        if (horizontalPosition > maxHorizontalPosition) {
            horizontalPosition = maxHorizontalPosition;
        }

        if (isCoverMode && leftPageIndex == 0) {
            rightVisible = false;
            // The cover is centered in the whole row width, not in a column.
            leftPageStart = (rowWidth - _PageSizes[0]) / 2;
            destinationX = leftPageStart;
            leftPageEnd = _PageSizes[0] + destinationX;
            if (rowWidth < _ClientRectangle.Width) {
                leftSourceX = 0;
                leftWidth = _PageSizes[0];
                destinationX = (_ClientRectangle.Width - _PageSizes[0]) / 2;
            }
            else if (viewRight > destinationX && horizontalPosition <= leftPageEnd) {
                if (horizontalPosition <= leftPageStart) {
                    leftSourceX = 0;
                    leftWidth = Math.Min(viewRight - leftPageStart, _PageSizes[0]);
                    destinationX = destinationX - horizontalPosition;
                }
                else {
                    leftSourceX = horizontalPosition - leftPageStart;
                    leftWidth = _PageSizes[0] - leftSourceX;
                    if (leftWidth > _ClientRectangle.Width) {
                        leftWidth = _ClientRectangle.Width;
                    }
                    destinationX = 0;
                }
            }
            else {
                leftVisible = false;
                leftWidth = 0;
                destinationX = _ClientRectangle.Width;
            }
        }
        else if (rowWidth < _ClientRectangle.Width) {
            leftSourceX = 0;
            leftWidth = _PageSizes[leftPageIndex];
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = _PageSizes[rightPageIndex];
            }
            // Offset of the centered row plus the page's offset inside its column. Example: client
            // 1000, row 830, column 410 and page 380 give 85 + 30 = 115.
            destinationX = (_ClientRectangle.Width - rowWidth) / 2 - _PageSizes[leftPageIndex] + _LeftColumnWidth;
        }
        else if (viewRight <= rightPageStart) {
            rightVisible = false;
            // destinationX still equals leftPageStart here, so this checks that the view reaches
            // the left page at all.
            if (horizontalPosition <= leftPageEnd && viewRight > destinationX) {
                if (horizontalPosition <= leftPageStart) {
                    leftSourceX = 0;
                    leftWidth = Math.Min(viewRight - leftPageStart, _PageSizes[leftPageIndex]);
                    destinationX = destinationX - horizontalPosition;
                }
                else {
                    leftSourceX = horizontalPosition - leftPageStart;
                    leftWidth = _PageSizes[leftPageIndex] - leftSourceX;
                    destinationX = 0;
                    if (leftWidth > _ClientRectangle.Width) {
                        leftWidth = _ClientRectangle.Width;
                    }
                }
            }
            else {
                leftVisible = false;
                // With the left page hidden, destinationX is set to the client width, so the left
                // slot lies past the client's right edge.
                destinationX = _ClientRectangle.Width;
            }
        }
        else if (horizontalPosition > leftPageEnd && rightPageIndex != -1) {
            leftWidth = 0;
            if (horizontalPosition > _PageSizes[rightPageIndex] + rightPageStart) {
                rightVisible = false;
                rightWidth = 0;
                destinationX = _ClientRectangle.Width;
            }
            else if (horizontalPosition <= rightPageStart) {
                rightSourceX = 0;
                rightWidth = viewRight - rightPageStart;
                destinationX = leftPageEnd - horizontalPosition;
                if (rightWidth > _PageSizes[rightPageIndex]) {
                    rightWidth = _PageSizes[rightPageIndex];
                }
            }
            else {
                rightSourceX = horizontalPosition - rightPageStart;
                rightWidth = _PageSizes[rightPageIndex] - rightSourceX;
                destinationX = -_HorizontalSpace;
                if (rightWidth > _ClientRectangle.Width) {
                    rightWidth = _ClientRectangle.Width;
                }
            }
        }
        else if (horizontalPosition > leftPageStart) {
            leftSourceX = horizontalPosition - leftPageStart;
            leftWidth = _PageSizes[leftPageIndex] - leftSourceX;
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = Math.Min(viewRight - rightPageStart, _PageSizes[rightPageIndex]);
            }
            destinationX = 0;
        }
        else {
            destinationX = destinationX - horizontalPosition;
            leftSourceX = 0;
            leftWidth = _PageSizes[leftPageIndex];
            if (rightPageIndex != -1) {
                rightSourceX = 0;
                rightWidth = Math.Min(viewRight - rightPageStart, _PageSizes[rightPageIndex]);
            }
        }
    }

    /// <summary>
    /// verticalPosition is a content position within the row and viewHeight is the client height
    /// still free. The results are relative to the top of that free area. Each page is centered in
    /// the row height, so even the tallest page has half a space above it.
    /// </summary>
    private void CalculateCenteredVerticalPairBorders(ref bool rightVisible, ref bool leftVisible, ref int leftSourceY, ref int rightSourceY, ref int leftHeight, ref int rightHeight, int spacing, int leftPageIndex, int rightPageIndex, int verticalPosition, int viewHeight, ref int leftDestinationY, ref int rightDestinationY, ref int leftBottomGap) {
        int pageVerticalPosition = verticalPosition - _PageVerticalPositions[leftPageIndex];
        int viewBottom = pageVerticalPosition + viewHeight;
        int rowHeight;
        if (rightPageIndex != -1 && rightPageIndex < _PageCount) {
            rowHeight = Math.Max(_PageHeights[leftPageIndex], _PageHeights[rightPageIndex]) + _VerticalSpace;
        }
        else {
            rowHeight = _PageHeights[leftPageIndex] + _VerticalSpace;
        }

        // The whole document fits: the first row is shifted down by half the free client height.
        // The left bottom gap makes this row use its row height plus that shift, so the rows after
        // it are shifted by the same amount.
        if (_PageHeightSum < _ClientRectangle.Height && leftPageIndex == 0) {
            rightHeight = 0;
            if (rightPageIndex != -1 && rightPageIndex < _PageCount) {
                rightSourceY = 0;
                rightHeight = _PageHeights[rightPageIndex];
                rightDestinationY = (rowHeight - _PageHeights[rightPageIndex]) / 2 + (_ClientRectangle.Height - _PageHeightSum) / 2;
            }
            leftSourceY = 0;
            leftHeight = _PageHeights[0];
            leftDestinationY = (rowHeight - _PageHeights[0]) / 2 + (_ClientRectangle.Height - _PageHeightSum) / 2;
            leftBottomGap = (rowHeight - _PageHeights[0]) / 2;
            return;
        }

        if (rightPageIndex != -1 && rightPageIndex < _PageCount) {
            int rightPageTop = (rowHeight - _PageHeights[rightPageIndex]) / 2;
            rightDestinationY = rightPageTop;
            // The right page is clipped only when the free area overlaps it; otherwise it is
            // hidden.
            if (rightPageTop < viewBottom && pageVerticalPosition <= _PageHeights[rightPageIndex] + rightPageTop) {
                if (pageVerticalPosition < rightPageTop) {
                    rightSourceY = 0;
                    rightHeight = viewBottom - rightDestinationY;
                    rightDestinationY = rightDestinationY - pageVerticalPosition;
                    if (rightHeight > _PageHeights[rightPageIndex]) {
                        rightHeight = _PageHeights[rightPageIndex];
                    }
                }
                else {
                    rightSourceY = pageVerticalPosition - rightPageTop;
                    rightHeight = _PageHeights[rightPageIndex] - rightSourceY;
                    rightDestinationY = 0;
                    if (rightHeight > viewHeight) {
                        rightHeight = viewHeight;
                    }
                }
            }
            else {
                rightVisible = false;
                rightHeight = 0;
                rightDestinationY = Math.Min(rowHeight - pageVerticalPosition, viewHeight);
            }
        }

        // Example: a row 210 high (tallest page 200 plus a space of 10) and a left page of 180
        // give a top of 15. At offset 0 with 600 free, the height 585 is cut to 180 and the gap is
        // 210 - 15 - 180 = 15, so the row uses 15 + 180 + 15 = 210.
        int leftPageTop = (rowHeight - _PageHeights[leftPageIndex]) / 2;
        leftDestinationY = leftPageTop;
        // The page starts below the free area. Setting leftDestinationY to viewHeight uses up the
        // rest of the client, which ends the caller's row loop.
        if (leftPageTop >= viewBottom) {
            leftVisible = false;
            leftHeight = 0;
            leftDestinationY = viewHeight;
            leftBottomGap = 0;
        }
        else if (pageVerticalPosition > _PageHeights[leftPageIndex] + leftPageTop) {
            leftVisible = false;
            leftHeight = 0;
            leftDestinationY = 0;
            leftBottomGap = rowHeight - pageVerticalPosition;
            if (leftBottomGap > viewHeight) {
                leftBottomGap = viewHeight;
            }
        }
        else if (pageVerticalPosition < leftPageTop) {
            leftSourceY = 0;
            leftHeight = viewBottom - leftDestinationY;
            leftBottomGap = 0;
            if (leftHeight > _PageHeights[leftPageIndex]) {
                leftHeight = _PageHeights[leftPageIndex];
                leftBottomGap = rowHeight - leftDestinationY - _PageHeights[leftPageIndex];
            }
            leftDestinationY = leftDestinationY - pageVerticalPosition;
        }
        else {
            leftSourceY = pageVerticalPosition - leftPageTop;
            leftHeight = _PageHeights[leftPageIndex] - leftSourceY;
            leftBottomGap = rowHeight - leftDestinationY - _PageHeights[leftPageIndex];
            leftDestinationY = 0;
            // The page is cut at the bottom of the free area, so no gap below it is counted.
            if (leftHeight > viewHeight) {
                leftHeight = viewHeight;
                leftBottomGap = 0;
            }
        }
    }

    /// <summary>
    /// Rows are found by comparing the position with the top of each following odd page. A position
    /// above page 1's top is in the cover row, which has no right page.
    /// </summary>
    private void FindCoverRow(ref bool leftVisible, ref bool rightVisible, ref int leftPageIndex, ref int rightPageIndex, int verticalPosition) {
        leftPageIndex = -1;
        rightPageIndex = -1;
        leftVisible = true;
        rightVisible = true;
        int pageCount = _PageCount;
        if (pageCount == 1) {
            leftPageIndex = 0;
            rightVisible = false;
        }
        else {
            for (int index = 0; index <= pageCount - 2; index += 2) {
                if (verticalPosition < _PageVerticalPositions[index + 1]) {
                    leftPageIndex = index - 1;
                    rightPageIndex = index;
                    if (leftPageIndex == -1) {
                        leftPageIndex = 0;
                        rightPageIndex = -1;
                        rightVisible = false;
                    }
                    break;
                }
            }
        }

        // The position lies in the last row. An even count ends on a lone odd page, and an odd
        // count ends on a pair.
        if (leftPageIndex == -1) {
            if (pageCount % 2 == 0) {
                leftPageIndex = pageCount - 1;
                rightVisible = false;
            }
            else {
                leftPageIndex = pageCount - 2;
                rightPageIndex = _PageCount - 1;
            }
        }

        // The index is set to -1 for a hidden right page, so callers can test the index alone.
        if (!rightVisible) {
            rightPageIndex = -1;
        }
    }

    private void FindFacingRow(ref bool leftVisible, ref bool rightVisible, ref int leftPageIndex, ref int rightPageIndex, int verticalPosition) {
        leftPageIndex = -1;
        rightPageIndex = -1;
        leftVisible = true;
        rightVisible = true;
        int pageCount = _PageCount;
        if (pageCount == 1) {
            leftPageIndex = 0;
            rightVisible = false;
        }
        else if (pageCount == 2) {
            leftPageIndex = 0;
            rightPageIndex = 1;
        }
        else {
            // Pair (index, index + 1) holds the position when the position lies above the top of
            // the pair starting at index + 2.
            for (int index = 0; index <= pageCount - 3; index += 2) {
                if (verticalPosition < _PageVerticalPositions[index + 2]) {
                    leftPageIndex = index;
                    rightPageIndex = index + 1;
                    break;
                }
            }
        }

        // The position lies in the last row. An odd count ends on a lone page, and an even count
        // ends on a pair.
        if (leftPageIndex == -1) {
            if (pageCount % 2 == 1) {
                leftPageIndex = pageCount - 1;
                rightVisible = false;
            }
            else {
                leftPageIndex = pageCount - 2;
                rightPageIndex = _PageCount - 1;
            }
        }

        if (!rightVisible) {
            rightPageIndex = -1;
        }
    }

    /// <summary>
    /// The non-continuous pair layout. Both pages are centered in the row height and cut by the
    /// client height, or centered in the client when the whole row fits. verticalPosition may be
    /// clamped and is passed back.
    /// </summary>
    private void CalculateVerticalPairBorders(ref bool rightVisible, ref bool leftVisible, ref int leftSourceY, ref int rightSourceY, ref int leftHeight, ref int rightHeight, int spacing, int leftPageIndex, int rightPageIndex, ref int verticalPosition, ref int leftDestinationY, ref int rightDestinationY) {
        // viewBottom is measured from the top of the row, like pageVerticalPosition.
        int viewBottom = _ClientRectangle.Height + verticalPosition - _PageVerticalPositions[leftPageIndex];
        int rowHeight;
        if (rightPageIndex != -1) {
            rowHeight = Math.Max(_PageHeights[leftPageIndex], _PageHeights[rightPageIndex]) + _VerticalSpace;
        }
        else {
            rowHeight = _PageHeights[leftPageIndex] + _VerticalSpace;
        }

        int pageVerticalPosition = verticalPosition - _PageVerticalPositions[leftPageIndex];
        // Negative when the row fits in the client. The fitting branch further down then snaps
        // verticalPosition back to the row top.
        int maxPageVerticalPosition = rowHeight - _ClientRectangle.Height;
        if (pageVerticalPosition > maxPageVerticalPosition) {
            pageVerticalPosition = maxPageVerticalPosition;
            verticalPosition = _PageVerticalPositions[leftPageIndex] + maxPageVerticalPosition;
        }
        leftDestinationY = (rowHeight - _PageHeights[leftPageIndex]) / 2;

        if (rightPageIndex != -1 && rightPageIndex < _PageCount) {
            rightDestinationY = (rowHeight - _PageHeights[rightPageIndex]) / 2;
            // The whole row fits, so the right page is centered in the client and shown in full.
            if (_ClientRectangle.Height >= rowHeight) {
                rightSourceY = 0;
                rightHeight = _PageHeights[rightPageIndex];
                rightDestinationY = (_ClientRectangle.Height - _PageHeights[rightPageIndex]) / 2;
            }
            else {
                int rightPageTop = rightDestinationY;
                if (rightPageTop < viewBottom && pageVerticalPosition <= _PageHeights[rightPageIndex] + rightPageTop) {
                    if (pageVerticalPosition < rightPageTop) {
                        rightSourceY = 0;
                        rightHeight = viewBottom - rightDestinationY;
                        rightDestinationY = rightDestinationY - pageVerticalPosition;
                        if (rightHeight > _PageHeights[rightPageIndex]) {
                            rightHeight = _PageHeights[rightPageIndex];
                        }
                    }
                    else {
                        rightSourceY = pageVerticalPosition - rightPageTop;
                        rightHeight = _PageHeights[rightPageIndex] - rightSourceY;
                        rightDestinationY = 0;
                        if (rightHeight > _ClientRectangle.Height) {
                            rightHeight = _ClientRectangle.Height;
                        }
                    }
                }
                else {
                    rightVisible = false;
                    // The right page lies outside the view and is hidden.
                    rightDestinationY = _ClientRectangle.Height;
                }
            }
        }

        // Same rule for the left page. Because this runs last, its snap to the row top overrides
        // the clamp above.
        if (_ClientRectangle.Height >= rowHeight) {
            leftDestinationY = (_ClientRectangle.Height - _PageHeights[leftPageIndex]) / 2;
            leftSourceY = 0;
            leftHeight = _PageHeights[leftPageIndex];
            verticalPosition = _PageVerticalPositions[leftPageIndex];
        }
        else {
            int leftPageTop = leftDestinationY;
            if (leftPageTop < viewBottom && pageVerticalPosition <= _PageHeights[leftPageIndex] + leftPageTop) {
                if (pageVerticalPosition <= leftPageTop) {
                    leftSourceY = 0;
                    leftHeight = viewBottom - leftDestinationY;
                    leftDestinationY = leftDestinationY - pageVerticalPosition;
                    if (leftHeight > _PageHeights[leftPageIndex]) {
                        leftHeight = _PageHeights[leftPageIndex];
                    }
                }
                else {
                    leftSourceY = pageVerticalPosition - leftPageTop;
                    leftHeight = _PageHeights[leftPageIndex] - leftSourceY;
                    leftDestinationY = 0;
                    if (leftHeight > _ClientRectangle.Height) {
                        leftHeight = _ClientRectangle.Height;
                    }
                }
            }
            else {
                leftVisible = false;
                leftDestinationY = _ClientRectangle.Height;
            }
        }
    }

    /// <summary>
    /// Signature of ViewChanged handlers. args carries the row height, vertical position, row
    /// width, cover flag and pages per row passed to UpdateVisibleArea.
    /// </summary>
    internal delegate void ViewChangedHandler(object sender, ViewChangeArgs args);
}
