/*
 * Checks PageLayout, the layout that raises ViewChanged. Scaling and zoom set per-page sizes and
 * row tops. ScrollTo and GoToPage choose the visible page parts and the current page, and
 * CanShowPage and GetPageBottom answer per row. The expected numbers assume an 800 by 600 client
 * area, 10 between rows and columns, and a border of 5. Handlers keep the ViewChangeArgs of the
 * last change, and LastScrollTime tells a scroll apart from a page jump.
 */
using System;
using System.Linq;

using ceTe.DynamicPDF.Viewer;
using Xunit;

public class PageLayoutTests {

    /// <summary>
    /// Flattens PageRectangles into an array of the placed page parts.
    /// </summary>
    private static PageLayoutItem[] Items(PageLayout layout) {
        return layout.PageRectangles.Cast<PageLayoutItem>().ToArray();
    }

    [Theory]
    [InlineData(nameof(PageDisplayMode.SinglePage), new[] { 0, 410, 570 })]
    [InlineData(nameof(PageDisplayMode.FacingPage), new[] { 0, 0, 410 })]
    [InlineData(nameof(PageDisplayMode.CoverFacingPage), new[] { 0, 410, 410 })]
    public void ApplyScalePlacesTheRowsOfEachMode(string mode, int[] rowTops) {
        // Same sizes as the PageLayout2 case: 0.5 gives 300x400, 200x150 and 300x400, and the row
        // tops follow from those heights plus the 10 gap.
        PageLayout layout = TestPdf.Layout(Enum.Parse<PageDisplayMode>(mode), 0.5f, 600, 800, 400, 300, 600, 800);

        Assert.Equal(0.5f, layout.Scale);
        Assert.Equal(new[] { 300, 200, 300 }, layout.PageSizes);
        Assert.Equal(new[] { 400, 150, 400 }, layout.PageHeights);
        Assert.Equal(rowTops, layout.PageVerticalPositions);
    }

    [Theory]
    [InlineData(nameof(Zoom.FitWidth), new[] { 780, 780 }, new[] { 2360, 295 })]
    [InlineData(nameof(Zoom.FitPage), new[] { 195, 780 }, new[] { 590, 295 })]
    public void SetZoomFitsEachPageToTheClientArea(string zoomName, int[] widths, int[] heights) {
        // The pages are 390x1180 and 780x295 at scale 1. FitWidth brings both to 780 wide, and
        // FitPage uses the smaller of the width fit and the height fit.
        PageLayout layout = TestPdf.Layout(PageDisplayMode.SinglePage, 1, 390, 1180, 780, 295);

        Zoom zoom = Enum.Parse<Zoom>(zoomName);
        layout.SetZoom(zoom);

        Assert.Equal(zoom, layout.Zoom);
        Assert.Equal(widths, layout.PageSizes);
        Assert.Equal(heights, layout.PageHeights);
        // Row tops are recomputed from the fitted heights, so the second row starts at the first
        // page's height plus the 10 gap.
        Assert.Equal(new[] { 0, heights[0] + 10 }, layout.PageVerticalPositions);
    }

    [Fact]
    public void ScrollToLaysOutTheRowAndReportsTheViewChange() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.FacingPage, 0.5f, TestPdf.Sample);
        ViewChangeArgs change = null;
        layout.ViewChanged += delegate(object sender, ViewChangeArgs args) {
            change = args;
        };
        long before = DateTime.Now.Ticks;

        // Vertical position 500 lies inside row (2, 3), which starts at 406. The layout reports
        // the row, not the raw position, and stamps LastScrollTime.
        layout.ScrollTo(0, 500, true);

        PageLayoutItem[] items = Items(layout);
        Assert.Equal(new[] { 2, 3 }, items.Select(item => item.PageIndex));
        Assert.Equal(new[] { 93, 409 }, items.Select(item => item.Destination.X));
        Assert.Equal(new[] { 102, 89 }, items.Select(item => item.Destination.Y));
        // CurrentPageIndex is the first page of the visible row.
        Assert.Equal(2, layout.CurrentPageIndex);
        // The row fits in the client area, so the position snaps to the row top.
        Assert.Equal(406, change.VerticalPosition);
        Assert.Equal(431, change.RowHeight);
        Assert.Equal(633, change.RowWidth);
        Assert.False(change.IsCoverMode);
        Assert.Equal(2, change.PagesPerRow);
        Assert.InRange(layout.LastScrollTime, before, DateTime.Now.Ticks);
    }

    [Fact]
    public void GoToPageClampsThePageAndIsNotAScroll() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.SinglePage, 1, TestPdf.Sample);

        // Page indices outside the range clamp to 0 through PageCount - 1, so 99 gives the last of
        // the five sample pages.
        layout.GoToPage(99, true);
        Assert.Equal(4, layout.CurrentPageIndex);
        Assert.Equal(4, Items(layout).Single().PageIndex);

        layout.GoToPage(-3, true);
        Assert.Equal(0, layout.CurrentPageIndex);

        layout.GoToLastPage();
        Assert.Equal(4, layout.CurrentPageIndex);
        layout.GoToFirstPage();
        Assert.Equal(0, layout.CurrentPageIndex);
        // Page jumps leave LastScrollTime at 0, unlike ScrollTo.
        Assert.Equal(0, layout.LastScrollTime);
    }

    [Fact]
    public void FitScaleLowersTheScaleUntilTheContentFits() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.SinglePage, 1, TestPdf.Sample);

        // Asked to fit 1000 into 800, the scale must end between 0.799 and 0.8 without
        // overshooting, so that 1000 * scale stays within 800.
        layout.FitScale(1000, 800);

        Assert.InRange(layout.Scale, 0.799f, 0.8f);
        Assert.True(layout.Scale * 1000 <= 800);
    }

    [Fact]
    public void RowQueriesUseTheOtherPageOfTheRow() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.FacingPage, 1, TestPdf.Sample);

        // In FacingPage the rows hold pages (0, 1), (2, 3) and (4), so the even pages start a row
        // and the odd ones report false.
        Assert.Equal(new[] { true, false, true, false, true }, Enumerable.Range(0, 5).Select(layout.CanShowPage));
        // Pages 0 and 1 end on the bottom of the taller one; page 4 is alone in its row.
        Assert.Equal(802, layout.GetPageBottom(1));
        // Rows (0, 1) and (2, 3) are 802 and 852 high, so page 4's row starts at 1654 and ends
        // after its 792 height plus 10.
        Assert.Equal(1654 + 792 + 10, layout.GetPageBottom(4));
    }

    [Fact]
    public void CoverRowsPairAnOddPageWithTheNextEvenPage() {
        // Four 612x792 pages at scale 1 in CoverFacingPage form the rows (0), (1, 2) and (3).
        PageLayout layout = TestPdf.Layout(PageDisplayMode.CoverFacingPage, 1, 612, 792, 612, 792, 612, 792, 612, 792);

        Assert.Equal(new[] { true, true, false, true }, Enumerable.Range(0, 4).Select(layout.CanShowPage));
        // Page 2 shares the second row, which starts at 802 and is 792 + 10 high.
        Assert.Equal(802 + 792 + 10, layout.GetPageBottom(2));
        // After switching to SinglePage, page 1 starts a row of its own.
        layout.PageDisplayMode = PageDisplayMode.SinglePage;
        Assert.True(layout.CanShowPage(1));
    }

    [Fact]
    public void OpenedPdfPageSizesReachTheLayoutRounded() {
        // The sizes 612.4x791.6 and 841.7x595.2 round to the nearest unit: 612, 792, 842 and 595.
        PdfDocument document = TestPdf.Open(612.4, 791.6, 841.7, 595.2);
        Assert.Equal(2, document.PageCount);

        PageLayout layout = new PageLayout(document, new System.Drawing.Rectangle(0, 0, 800, 600));

        Assert.Equal(new[] { 612, 842 }, layout.OriginalPageSizes);
        Assert.Equal(new[] { 792, 595 }, layout.OriginalPageHeights);
        // Page 1 starts below page 0's 792 height plus the 10 gap.
        Assert.Equal(new[] { 0, 802 }, layout.PageVerticalPositions);
    }

    [Fact]
    public void SinglePageScrollIsClampedToThePage() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.SinglePage, 1, TestPdf.Sample);
        ViewChangeArgs change = null;
        layout.ViewChanged += delegate(object sender, ViewChangeArgs args) {
            change = args;
        };

        // Both coordinates lie past the end of page 1, so the layout clamps them.
        layout.ScrollTo(500, 900, true);

        // Page 1 is 842 wide: the right border meets the client edge at 62, and its row ends
        // at the client bottom at 802 + 5.
        PageLayoutItem item = Items(layout).Single();
        Assert.Equal(1, item.PageIndex);
        // The page is read from 52, which is 10 in from the clamped 62. It is drawn 790 wide, 10
        // less than the client width.
        Assert.Equal(52, item.Source.X);
        Assert.Equal(790, item.Size.Width);
        Assert.Equal(807, change.VerticalPosition);
        // PageToViewRatio uses the requested 900, not the clamped 807: 900 lies 98 past the row
        // top at 802, divided by the 595 page height.
        Assert.Equal(98f / 595, layout.PageToViewRatio, 5);
    }

    [Theory]
    [InlineData(nameof(PageDisplayMode.FacingPage), 5, new[] { 4 })]
    [InlineData(nameof(PageDisplayMode.CoverFacingPage), 4, new[] { 3 })]
    [InlineData(nameof(PageDisplayMode.CoverFacingPage), 5, new[] { 3, 4 })]
    public void ScrollPastTheEndShowsTheLastRow(string mode, int pageCount, int[] pages) {
        // Sample holds width and height pairs, so Take(pageCount * 2) keeps the first pageCount
        // pages.
        PageLayout layout = TestPdf.Layout(Enum.Parse<PageDisplayMode>(mode), 0.5f, TestPdf.Sample.Take(pageCount * 2).ToArray());

        // FacingPage with five pages ends in row (4). CoverFacingPage ends in row (3) with four
        // pages and in row (3, 4) with five.
        layout.ScrollTo(0, 10000, true);

        Assert.Equal(pages, Items(layout).Select(item => item.PageIndex));
        Assert.Equal(pages[0], layout.CurrentPageIndex);
    }

    [Fact]
    public void RowBelowTheFirstIsCutAtTheClientBottom() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.FacingPage, 1, TestPdf.Sample);

        // 802 is exactly the top of row (2, 3), right after row (0, 1).
        layout.ScrollTo(0, 802, true);

        // Row (2, 3) is 852 high: each page is centred in it and cut where the client ends.
        PageLayoutItem[] items = Items(layout);
        Assert.Equal(new[] { 30, 5 }, items.Select(item => item.Destination.Y));
        Assert.Equal(new[] { 570, 595 }, items.Select(item => item.Size.Height));
        // Page 3 sits to the right of the 612 wide page 2, so only 168 of its width fits before
        // the right client edge.
        Assert.Equal(new[] { 612, 168 }, items.Select(item => item.Size.Width));
    }

    [Theory]
    [InlineData(nameof(PageDisplayMode.FacingPage))]
    [InlineData(nameof(PageDisplayMode.FacingPageContinuous))]
    public void RightPageKeepsItsPlaceWhenTheShorterLeftPageScrollsOut(string mode) {
        // The pages are 300x100 and 300x1500. In both the paged and the continuous facing modes
        // the row is 1510 high.
        PageLayout layout = TestPdf.Layout(Enum.Parse<PageDisplayMode>(mode), 1, 300, 100, 300, 1500);

        // The 100 high left page is centred in the 1510 high row, from 705 to 805.
        layout.ScrollTo(0, 200, true);
        Assert.Equal(new[] { 95, 405 }, Items(layout).Select(item => item.Destination.X));
        // By 850 the left page, which ends at 805, is out of view, and the right page keeps x 405
        // instead of moving.
        layout.ScrollTo(0, 850, true);
        PageLayoutItem right = Items(layout).Single();
        Assert.Equal((1, 405), (right.PageIndex, right.Destination.X));
    }

    [Fact]
    public void ContinuousScrollShowsTheRowsOneBelowTheOther() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.FacingPageContinuous, 0.5f, TestPdf.Sample);
        ViewChangeArgs change = null;
        layout.ViewChanged += delegate(object sender, ViewChangeArgs args) {
            change = args;
        };

        // At 0.5, row (0, 1) covers 0 to 406, and row (2, 3) follows it without snapping.
        layout.ScrollTo(0, 0, true);

        // Row (0, 1) is 406 high, so row (2, 3) starts there, cut at the client bottom.
        PageLayoutItem[] items = Items(layout);
        Assert.Equal(new[] { 0, 1, 2, 3 }, items.Select(item => item.PageIndex));
        Assert.Equal(new[] { 31, 347, 31, 347 }, items.Select(item => item.Destination.X));
        Assert.Equal(new[] { 5, 54, 406 + 17, 406 + 5 }, items.Select(item => item.Destination.Y));
        Assert.Equal(new[] { 396, 297, 177, 189 }, items.Select(item => item.Size.Height));
        Assert.Equal(0, layout.CurrentPageIndex);
        // RowWidth adds two column widths, 316 and 431, and the 10 gap between them.
        Assert.Equal((406, 0, 316 + 10 + 431, false, 2), (change.RowHeight, change.VerticalPosition, change.RowWidth, change.IsCoverMode, change.PagesPerRow));
        // In a continuous facing mode, page 1 still does not start a row.
        Assert.False(layout.CanShowPage(1));
    }

    [Fact]
    public void ContinuousScrollPastTheEndEndsTheLastRowAtTheClientBottom() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.FacingPageContinuous, 0.5f, TestPdf.Sample);
        ViewChangeArgs change = null;
        layout.ViewChanged += delegate(object sender, ViewChangeArgs args) {
            change = args;
        };

        layout.ScrollTo(0, 10000, true);

        // The document is 1243 high: 643 is the last position, and page 4's row ends at 600.
        PageLayoutItem[] items = Items(layout);
        Assert.Equal(643, change.VerticalPosition);
        Assert.Equal(new[] { 2, 3, 4 }, items.Select(item => item.PageIndex));
        Assert.Equal(600 - 5, items[2].Destination.Y + items[2].Size.Height);
        // The last view begins with row (2, 3), so the current page is 2.
        Assert.Equal(2, layout.CurrentPageIndex);
    }

    [Fact]
    public void ContinuousCoverRowIsCentredAcrossBothColumns() {
        PageLayout layout = TestPdf.Layout(PageDisplayMode.CoverFacingPageContinuous, 1, TestPdf.Sample);

        // At scale 1 and at the top, the cover row is the only one in view.
        layout.ScrollTo(0, 0, true);

        // The columns are 852 and 622 wide with 10 between: the 612 cover starts at 436.
        PageLayoutItem cover = Items(layout).Single();
        Assert.Equal(0, cover.PageIndex);
        Assert.Equal(436, cover.Destination.X);
        // The cover is cut at the right client edge, so only 800 - 436 of its width shows.
        Assert.Equal(800 - 436, cover.Size.Width);
        // With a cover, page 1 starts a row and page 2 joins it.
        Assert.True(layout.CanShowPage(1));
        Assert.False(layout.CanShowPage(2));
    }
}
