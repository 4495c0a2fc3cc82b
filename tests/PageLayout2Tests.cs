/*
 * Fixes the layout arithmetic of PageLayout2 against known page sizes: scaled widths and heights,
 * row tops with a 10 unit gap, fitting zooms, and the page parts LocatePages places for a scroll
 * position. The layouts are built from flat width and height pairs. LocatePages takes the scroll
 * position by reference and writes back the clamped one. The tests then read ViewingLocations, the
 * top, middle and bottom page indices, and the ViewChange it left behind.
 */
using System;
using System.Linq;

using ceTe.DynamicPDF.Viewer;
using Xunit;

public class PageLayout2Tests {

    /// <summary>
    /// Turns ViewingLocations into an array so the tests can index it and project its placed parts.
    /// </summary>
    private static PageLayoutItem[] Items(PageLayout2 layout) {
        return layout.ViewingLocations.Cast<PageLayoutItem>().ToArray();
    }

    [Theory]
    [InlineData(nameof(PageDisplayMode.SinglePage), new[] { 0, 410, 570 })]
    [InlineData(nameof(PageDisplayMode.FacingPage), new[] { 0, 0, 410 })]
    [InlineData(nameof(PageDisplayMode.CoverFacingPage), new[] { 0, 410, 410 })]
    public void ApplyScalePlacesTheRowsOfEachMode(string mode, int[] rowTops) {
        // At scale 0.5 the pages 600x800, 400x300 and 600x800 become 300x400, 200x150 and 300x400.
        // SinglePage stacks them at 0, 400 + 10 = 410 and 410 + 150 + 10 = 570. FacingPage puts
        // pages 0 and 1 in row 0, so page 2 starts at 400 + 10. CoverFacingPage gives page 0 a row
        // of its own and puts pages 1 and 2 together at 410.
        PageLayout2 layout = TestPdf.Layout2(Enum.Parse<PageDisplayMode>(mode), 0.5f, 600, 800, 400, 300, 600, 800);

        Assert.Equal(new[] { 300, 200, 300 }, layout.ScaledPageWidths);
        Assert.Equal(new[] { 400, 150, 400 }, layout.ScaledPageHeights);
        Assert.Equal(rowTops, layout.YOffsets);
    }

    [Theory]
    [InlineData(nameof(Zoom.FitWidth), new[] { 780, 780 }, new[] { 2360, 295 })]
    [InlineData(nameof(Zoom.FitPage), new[] { 195, 780 }, new[] { 590, 295 })]
    public void ApplyZoomFitsEachPageToTheViewport(string zoom, int[] widths, int[] heights) {
        // FitWidth brings both pages to 780 wide, so the 390x1180 page doubles to 2360 high.
        // FitPage takes the smaller of the two fits. Page 0 gets min(2, 0.5) and becomes 195x590,
        // and page 1 stays at 780x295.
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.SinglePage, 1, 390, 1180, 780, 295);

        layout.ApplyZoom(Enum.Parse<Zoom>(zoom));

        Assert.Equal(widths, layout.ScaledPageWidths);
        Assert.Equal(heights, layout.ScaledPageHeights);
        // The second row starts 10 below the first page's fitted height.
        Assert.Equal(new[] { 0, heights[0] + 10 }, layout.YOffsets);
    }

    [Fact]
    public void RefitScaleFitsTheWidestPageToTheViewingWidth() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.SinglePage, 1, TestPdf.Sample);

        // Without the minimum flag, the viewing width is the 500 asked for, and FitScale brings
        // the 842 wide page to about 480.
        layout.RefitScale(700, 500, false);
        Assert.Equal(500, layout.ViewingWidth);
        Assert.Equal(500, layout.MaximumViewingWidth);
        Assert.InRange(layout.FitScale * 842, 479, 480);

        // Raised to the minimum width, and FitScale starts again from 1.
        layout.RefitScale(700, 500, true);
        Assert.Equal(700, layout.ViewingWidth);
        Assert.InRange(layout.FitScale * 842, 679, 680);

        // With the flag set, asking for 900 yields a viewing width of 800.
        layout.RefitScale(0, 900, true);
        Assert.Equal(800, layout.ViewingWidth);
    }

    [Fact]
    public void LocatePagesFindsTheVisibleRow() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.FacingPage, 0.5f, TestPdf.Sample);
        int scrollX = 50;
        int scrollY = 500;

        // Row (2, 3) starts at 406 and fits the client area, so scrollY snaps to it and scrollX
        // returns to 0. Proportion is the 94 that 500 lies past 406, divided by 396.
        layout.LocatePages(ref scrollX, ref scrollY);

        PageLayoutItem[] items = Items(layout);
        Assert.Equal(new[] { 2, 3 }, items.Select(item => item.PageIndex));
        Assert.Equal(new[] { 93, 409 }, items.Select(item => item.Destination.X));
        Assert.Equal(new[] { 102, 89 }, items.Select(item => item.Destination.Y));
        Assert.Equal(0, scrollX);
        Assert.Equal(406, scrollY);
        Assert.Equal((2, 3, 3), (layout.TopPageIndex, layout.MiddlePageIndex, layout.BottomPageIndex));
        Assert.Equal(94f / 396, layout.Proportion, 5);
        ViewChangeArgs change = layout.ViewChange;
        Assert.Equal((431, 406, 634, false, 2), (change.RowHeight, change.VerticalPosition, change.RowWidth, change.IsCoverMode, change.PagesPerRow));
    }

    [Theory]
    [InlineData(nameof(PageDisplayMode.FacingPage))]
    [InlineData(nameof(PageDisplayMode.FacingPageContinuous))]
    public void LocatePagesKeepsTheSecondPageWhenTheShorterFirstScrollsOut(string mode) {
        // The pages are 300x100 and 300x1500 at scale 1. The row is 300 + 10 + 300 = 610 wide, so
        // the pages sit 310 apart, at 95 and 405.
        PageLayout2 layout = TestPdf.Layout2(Enum.Parse<PageDisplayMode>(mode), 1, 300, 100, 300, 1500);
        int scrollX = 0;
        int scrollY = 200;

        // The 100 high first page is centred in the 1510 high row, from 705 to 805.
        layout.LocatePages(ref scrollX, ref scrollY);
        Assert.Equal(new[] { 95, 405 }, Items(layout).Select(item => item.Destination.X));
        // At 850 the first page, which ends at 805, is above the view. Page 1 keeps x 405 instead
        // of being placed again as a lone page.
        scrollY = 850;
        layout.LocatePages(ref scrollX, ref scrollY);
        PageLayoutItem second = Items(layout).Single();
        Assert.Equal((1, 405), (second.PageIndex, second.Destination.X));
    }

    [Fact]
    public void LocateSinglePageRefreshesTheViewChange() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.SinglePage, 1, TestPdf.Sample);
        int scrollX = 500;
        int scrollY = 900;

        // Page 1 is 842 wide, so its row is 862 with borders, and scrollX clamps to 862 - 800 =
        // 62. The row starts at 802 and is 605 high, so scrollY clamps to 802 + 605 - 600 = 807.
        layout.LocatePages(ref scrollX, ref scrollY);

        Assert.Equal((62, 807), (scrollX, scrollY));
        Assert.Equal((1, -1, 1), (layout.TopPageIndex, layout.MiddlePageIndex, layout.BottomPageIndex));
        ViewChangeArgs change = layout.ViewChange;
        Assert.Equal((605, 807, 862, false, 1), (change.RowHeight, change.VerticalPosition, change.RowWidth, change.IsCoverMode, change.PagesPerRow));
    }

    [Fact]
    public void RecordRefreshTimeKeepsTheCurrentTime() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.SinglePage, 1, TestPdf.Sample);
        long before = DateTime.Now.Ticks;

        // LastScrollLoad must fall between two DateTime.Now tick readings taken around the call.
        layout.RecordRefreshTime();

        Assert.InRange(layout.LastScrollLoad, before, DateTime.Now.Ticks);
    }

    [Fact]
    public void LocateContinuousPagesShowsTheRowsOneBelowTheOther() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.CoverFacingPageContinuous, 0.5f, TestPdf.Sample);
        int scrollX = 0;
        int scrollY = 0;

        // From the top at 0.5, the cover row is 406 high. Pages 1 and 2 below it are both cut at
        // the client bottom: 460 + 140 and 411 + 189 each reach 600.
        layout.LocatePages(ref scrollX, ref scrollY);

        // The cover is centred across both columns, and row (1, 2) starts below its 406.
        PageLayoutItem[] items = Items(layout);
        Assert.Equal(new[] { 0, 1, 2 }, items.Select(item => item.PageIndex));
        Assert.Equal(new[] { 247, 31, 462 }, items.Select(item => item.Destination.X));
        Assert.Equal(new[] { 5, 406 + 54, 406 + 5 }, items.Select(item => item.Destination.Y));
        Assert.Equal(new[] { 396, 140, 189 }, items.Select(item => item.Size.Height));
        Assert.Equal((0, -1, 2), (layout.TopPageIndex, layout.MiddlePageIndex, layout.BottomPageIndex));
        ViewChangeArgs change = layout.ViewChange;
        Assert.Equal((406, 0, 757, true, 2), (change.RowHeight, change.VerticalPosition, change.RowWidth, change.IsCoverMode, change.PagesPerRow));
    }

    [Fact]
    public void LocateContinuousPagesPullsBackPastTheEnd() {
        PageLayout2 layout = TestPdf.Layout2(PageDisplayMode.FacingPageContinuous, 0.5f, TestPdf.Sample);
        int scrollX = 0;
        int scrollY = 10000;

        // A position far past the end is pulled back to 643. The page in the last row then ends 5
        // above the 600 bottom.
        layout.LocatePages(ref scrollX, ref scrollY);

        PageLayoutItem[] items = Items(layout);
        Assert.Equal(643, scrollY);
        Assert.Equal(new[] { 2, 3, 4 }, items.Select(item => item.PageIndex));
        Assert.Equal(600 - 5, items[2].Destination.Y + items[2].Size.Height);
        Assert.Equal((2, 3, 4), (layout.TopPageIndex, layout.MiddlePageIndex, layout.BottomPageIndex));
    }
}
