/*
 * Works out where each page of a PDF sits in one tall scrollable image, and which part of each
 * page shows in the viewport at a given scroll position. The constructor reads the page sizes and
 * lays the pages out at scale 1. ApplyScale or ApplyZoom then recompute the scaled sizes, the row
 * top offsets and the column widths. LocatePages reads those stored arrays to find the row under
 * the scroll position, clamp the scroll values and rebuild ViewingLocations with source points,
 * target points, sizes and per-page scales. Each locate call also records the top, middle and
 * bottom page indexes, the proportion scrolled into the top page and a fresh ViewChange, so a
 * layout call must come first whenever the scale changes.
 */
using System;
using System.Collections;
using System.Drawing;
using ceTe.DynamicPDF.Viewer;

/// <summary>
/// Lays out the pages of the document and determines the visible parts of the pages in the viewport.
/// </summary>
internal partial class PageLayout2 { 
	#region MEMBER VARIABLES
	internal object Tag;
	/// <summary>
	/// Scale at which the widest page fits the viewing width between the borders. It starts at 1,
	/// and ShrinkScaleToFit only lowers it, in steps of 0.001.
	/// </summary>
	internal float FitScale;

	/// <summary>
	/// Ticks from DateTime.Now at the last RecordRefreshTime call; zero until that is first called.
	/// </summary>
	private long _lastScrollLoad;

	//layout items describing the visible parts of the pages
	private System.Collections.ArrayList _viewingLocations;

	//arrays describing the images
	private int[] _scaledPageWidths;
	private int[] _scaledPageHeights;
	/// <summary>
	/// Unscaled page sizes read in the constructor, rounded to whole units. Every layout multiplies
	/// them by a scale, and the locate methods divide the scaled width by them to get each item's
	/// page scale.
	/// </summary>
	private int[] _pageWidths;
	private int[] _pageHeights;
	/// <summary>
	/// Height of the whole stacked image: the last row's top, plus that row's height, plus one
	/// trailing gap. Continuous mode clamps scrollY against it.
	/// </summary>
	private int _totalImageHeight;
	private int _numPages;
	/// <summary>
	/// Column widths in the facing layouts: the widest scaled page that falls in that column, plus
	/// one border width.
	/// </summary>
	private int _leftColumnWidth;
	private int _rightColumnWidth;
	/// <summary>
	/// Top of each page's row in the stacked image, in scaled pixels. Both pages of a facing row
	/// share one offset, and the row lookups compare scrollY against these values.
	/// </summary>
	private int[] _yOffsets;
	/// <summary>
	/// Border on both sides plus the widest scaled page; only the single column layouts set it.
	/// </summary>
	private int _totalImageWidth;
	private int _lastViewportWidth;
	private int _lastViewportHeight;
	private int _yDistanceBetweenPages;
	private int _xDistanceBetweenPages;
	private ViewState _viewState;
	/// <summary>
	/// Replaced by a new object at the end of every locate call.
	/// </summary>
	private ViewChangeArgs _viewChange;
	private ceTe.DynamicPDF.Viewer.PdfDocument _pdfDocument;
	private PageRenderer _pageRenderer;
	private System.Drawing.Rectangle _viewportBounds;
	/// <summary>
	/// Set by every locate call. Top is the first page of the row at the scroll position, middle is
	/// its partner or -1, and bottom is the last page placed. In continuous mode, bottom is the
	/// last page of the lowest row reached.
	/// </summary>
	private int _topPageIndex;
	private int _middlePageIndex;
	private int _bottomPageIndex;
	/// <summary>
	/// Fraction of the top page's scaled height that lies above the scroll position. In the single
	/// and facing modes it is taken before scrollY is clamped vertically.
	/// </summary>
	private float _proportion;
	private int _pageBorderWidth;//width in pixels that separates a page from the edge
	private int _minimumWidth;
	private bool _allowResizeToMinimumWidth;
	/// <summary>
	/// Width that the fit scale is computed for; set by calculateFitScale.
	/// </summary>
	private int _viewingWidth;
	private int _maximumViewingWidth;
	private float _zoomedScale;
	private PageDisplayMode _pageDisplayMode;

	#endregion

	/// <summary>
	/// Reads the page sizes of the document, rounded to whole pixels, and lays the pages out in the
	/// display mode at scale 1.
	/// </summary>
	internal PageLayout2(ceTe.DynamicPDF.Viewer.PdfDocument document, System.Drawing.Rectangle viewportBounds, PageDisplayMode pageDisplayMode) {
		_pdfDocument = document;
		_viewportBounds = viewportBounds;
		_pageDisplayMode = pageDisplayMode;
		_numPages = document.PageCount;
		_pageWidths = new int[_numPages];
		_pageHeights = new int[_numPages];
		_scaledPageWidths = new int[_numPages];
		_scaledPageHeights = new int[_numPages];
		_yOffsets = new int[_numPages];
		for (int i=0;i<_numPages;i++){
			_pageWidths[i] = (int)System.Math.Round(document.GetPageWidth(i));
			_pageHeights[i] = (int)System.Math.Round(document.GetPageHeight(i));
		}
		_viewingLocations = new System.Collections.ArrayList();
		// Border, horizontal gap and vertical gap are all 10 pixels; all the layout and locate
		// arithmetic reads them from these fields.
		_pageBorderWidth = 10;
		_xDistanceBetweenPages = 10;
		_yDistanceBetweenPages = 10;
		FitScale = 1;
		// The initial layout fills every array at the unscaled size, so LocatePages can run right
		// after construction. Index 0 is written unconditionally, so the document needs at least
		// one page.
		setScale(1);
	}

	internal long LastScrollLoad {
		get { return _lastScrollLoad; }
	}

	/// <summary>
	/// These properties hand out the live arrays, so callers see the values of later layout calls.
	/// </summary>
	internal int[] ScaledPageWidths {
		get { return _scaledPageWidths; }
	}

	internal int[] ScaledPageHeights {
		get { return _scaledPageHeights; }
	}

	internal System.Collections.ArrayList ViewingLocations {
		get { return _viewingLocations; }
	}

	internal int[] YOffsets {
		get { return _yOffsets; }
	}

	internal int TopPageIndex {
		get { return _topPageIndex; }
	}

	internal int MiddlePageIndex {
		get { return _middlePageIndex; }
	}

	internal int BottomPageIndex {
		get { return _bottomPageIndex; }
	}

	internal int LeftColumnWidth {
		get { return _leftColumnWidth; }
	}

	internal float Proportion {
		get { return _proportion; }
	}

	internal int ViewingWidth {
		get { return _viewingWidth; }
	}

	internal int MaximumViewingWidth {
		get { return _maximumViewingWidth; }
	}

	internal float ZoomedScale {
		get { return _zoomedScale; }
		set { _zoomedScale = value; }
	}

	internal int[] PageWidths {
		get { return _pageWidths; }
	}

	internal int[] PageHeights {
		get { return _pageHeights; }
	}

	internal ViewChangeArgs ViewChange {
		get { return _viewChange; }
	}

	internal void ApplyScale(float scale) {
		// Lays out according to the display mode. A mode not listed in setScale's switch leaves
		// the previous layout in place.
		setScale(scale);
	}

	internal void ApplyZoom(ceTe.DynamicPDF.Viewer.Zoom zoomLevel){
		// Zoom layouts are always a single column, whatever the display mode, and each page gets
		// its own fit scale from getPageScale.
		setZoom(zoomLevel);
	}

	private void setScale(float scale){
		switch (_pageDisplayMode) {
			case PageDisplayMode.SinglePage:
				layoutSingleColumn(scale);
				break;
			case PageDisplayMode.FacingPage:
			case PageDisplayMode.FacingPageContinuous:
				layoutFacingPages(scale);
				break;
			case PageDisplayMode.CoverFacingPage:
			case PageDisplayMode.CoverFacingPageContinuous:
				layoutCoverPages(scale);
				break;
		}
	}

	private void setZoom(ceTe.DynamicPDF.Viewer.Zoom zoomLevel){
		layoutSingleColumn(zoomLevel);
	}

	/// <summary>
	/// The scale that makes the page and a border on each side fill the viewport width, and for
	/// FitPage also the page and one gap fit the viewport height.
	/// </summary>
	private float getPageScale(int i, ceTe.DynamicPDF.Viewer.Zoom zoomLevel){
		// With a viewport 820 wide and a page 612 wide, the width scale is (820 - 20) / 612, about
		// 1.307. Any zoom level other than FitPage uses this scale alone.
		float scale = (float)(_viewportBounds.Width - _pageBorderWidth * 2) / _pageWidths[i];
		// FitPage takes the smaller of the width and height scales. With a viewport 800 high and a
		// page 792 high, the height scale is 790 / 792, about 0.997, and that one wins.
		if (zoomLevel == ceTe.DynamicPDF.Viewer.Zoom.FitPage)
			scale = System.Math.Min(scale, (float)(_viewportBounds.Height - _yDistanceBetweenPages) / _pageHeights[i]);
		return scale;
	}

	/// <summary>
	/// Records the time of the last refresh.
	/// </summary>
	internal void RecordRefreshTime(){
		// Ticks are 100-nanosecond units of local time.
		_lastScrollLoad=DateTime.Now.Ticks;
	}

	internal void RefitScale(int minimumWidth, int maximumViewingWidth, bool allowResizeToMinimumWidth){
		calculateFitScale(minimumWidth, maximumViewingWidth, allowResizeToMinimumWidth);
	}

	/// <summary>
	/// The viewing width is the viewport width, at most maximumViewingWidth, and raised to
	/// minimumWidth when that is allowed. FitScale then shrinks from 1 until the widest page fits
	/// in it between the borders.
	/// </summary>
	private void calculateFitScale(int minimumWidth, int maximumViewingWidth, bool allowResizeToMinimumWidth){
		_minimumWidth = minimumWidth;
		_maximumViewingWidth = maximumViewingWidth;
		_allowResizeToMinimumWidth = allowResizeToMinimumWidth;
		// A viewport 900 wide with maximumViewingWidth 600 gives 600. If minimumWidth is 700 and
		// resizing is allowed, it becomes 700.
		_viewingWidth = System.Math.Min(_viewportBounds.Width, maximumViewingWidth);
		if (allowResizeToMinimumWidth && _viewingWidth < minimumWidth)
			_viewingWidth = minimumWidth;

		int widest = 0;
		// Only the widest unscaled page decides the fit; narrower pages never do.
		for (int i=0;i<_numPages;i++)
			widest = System.Math.Max(widest, _pageWidths[i]);
		// Resetting to 1 first lets the scale grow back after the viewport widens, since
		// ShrinkScaleToFit only lowers it. Example: a widest page of 612 and a viewing width of
		// 600 leave 580 available, and the scale stops near 0.947, where 612 times it no longer
		// exceeds 580.
		FitScale = 1;
		ShrinkScaleToFit(widest, _viewingWidth - _pageBorderWidth * 2);
	}

	/// <summary>
	/// Finds the visible parts of the pages at the scroll position for the display mode. Both
	/// values come back clamped.
	/// </summary>
	internal void LocatePages(ref int scrollX, ref int scrollY) {
		switch (_pageDisplayMode) {
			case PageDisplayMode.SinglePage:
				locateSinglePage(ref scrollX, ref scrollY);
				break;
			case PageDisplayMode.FacingPage:
				locateFacingPages(ref scrollX, ref scrollY);
				break;
			case PageDisplayMode.CoverFacingPage:
				locateCoverPages(ref scrollX, ref scrollY);
				break;
			case PageDisplayMode.FacingPageContinuous:
				locateContinuousPages(ref scrollX, ref scrollY, false);
				break;
			case PageDisplayMode.CoverFacingPageContinuous:
				locateContinuousPages(ref scrollX, ref scrollY, true);
				break;
		}
	}

	private void updateViewChange(int rowHeight, int scrollY, int rowWidth, bool coverMode, int pagesPerRow) {
		_viewChange = new ViewChangeArgs(rowHeight, scrollY, rowWidth, coverMode, pagesPerRow);
	}

	/// <summary>
	/// Lowers the fit scale until the scaled size fits into the available size.
	/// </summary>
	internal void ShrinkScaleToFit(int size, int available){
		// Starts from the current FitScale and never raises it. The result is the first step at or
		// under available / size, up to the error of repeated float subtraction. If size already
		// fits, FitScale is left as it is.
		float pageSize = size;
		double limit = available;
		while ((double)FitScale * pageSize > limit)
			FitScale = FitScale - 0.001f;
	}

	private void layoutSingleColumn(ceTe.DynamicPDF.Viewer.Zoom zoomLevel){
		float scale = getPageScale(0, zoomLevel);
		// Truncating casts here, unlike the rounding Convert.ToInt32 in the scale layouts: 612
		// times 1.307 gives 799, not 800.
		_scaledPageWidths[0] = (int)(_pageWidths[0] * (double)scale);
		_scaledPageHeights[0] = (int)(_pageHeights[0] * (double)scale);
		// Each page lies one gap below the previous one, and the first starts at 0.
		_yOffsets[0]=0;
		_totalImageWidth=_pageBorderWidth*2+_scaledPageWidths[0];

		for (int i=1;i<_numPages;i++){
			scale = getPageScale(i, zoomLevel);
			_scaledPageWidths[i] = (int)(_pageWidths[i] * (double)scale);
			_scaledPageHeights[i] = (int)(_pageHeights[i] * (double)scale);
			_totalImageWidth=System.Math.Max(_totalImageWidth,_pageBorderWidth*2+_scaledPageWidths[i]);
			// At scale 1 with pages 792 high, the offsets are 0, 802 and 1604.
			_yOffsets[i]=_scaledPageHeights[i-1]+_yOffsets[i-1]+_yDistanceBetweenPages;
		}

		int last = _numPages-1;
		// A trailing gap follows the last page, so three 792-high pages total 1604 + 792 + 10 =
		// 2406.
		_totalImageHeight=_yOffsets[last]+_scaledPageHeights[last]+_yDistanceBetweenPages;
	}

	private void layoutSingleColumn(float scale){
		// Convert.ToInt32 rounds to the nearest integer with ties to even: 612 times 1.5 gives
		// 918, and a product of 2.5 would give 2.
		_scaledPageWidths[0] = Convert.ToInt32(_pageWidths[0] * scale);
		_scaledPageHeights[0] = Convert.ToInt32(_pageHeights[0] * scale);
		_yOffsets[0]=0;
		_totalImageWidth=_pageBorderWidth*2+_scaledPageWidths[0];

		int counter =1;

		while (counter<_numPages){
			_scaledPageWidths[counter] = Convert.ToInt32(_pageWidths[counter] * scale);
			_scaledPageHeights[counter] = Convert.ToInt32(_pageHeights[counter] * scale);
			_totalImageWidth=System.Math.Max(_totalImageWidth,_pageBorderWidth*2+_scaledPageWidths[counter]);
			_yOffsets[counter]=_scaledPageHeights[counter-1]+_yOffsets[counter-1]+_yDistanceBetweenPages;
			counter++;
		}

		int last = _numPages-1;
		_totalImageHeight=_yOffsets[last]+_scaledPageHeights[last]+_yDistanceBetweenPages;
	}

	private void layoutFacingPages(float scale){
		// Pages pair up as 0-1, 2-3 and so on; even indexes form the left column and odd indexes
		// the right.
		_scaledPageWidths[0] = Convert.ToInt32(_pageWidths[0] * scale);
		_scaledPageHeights[0] = Convert.ToInt32(_pageHeights[0] * scale);
		_yOffsets[0]=0;
		_leftColumnWidth=_scaledPageWidths[0];

		if (_numPages>1){
			_scaledPageWidths[1]=Convert.ToInt32(_pageWidths[1]*scale);
			_scaledPageHeights[1]=Convert.ToInt32(_pageHeights[1]*scale);
			// Both pages of the first row start at 0.
			_yOffsets[1]=0;
			_rightColumnWidth=_scaledPageWidths[1];
		}

		int counter =2;

		// Each pass lays out one complete pair. An odd last page is left for the step after the
		// loop.
		while (counter+1<_numPages){
			_scaledPageWidths[counter+1]=Convert.ToInt32(_pageWidths[counter+1] * scale);
			_scaledPageHeights[counter+1]=Convert.ToInt32(_pageHeights[counter+1] * scale);

			_scaledPageWidths[counter] = Convert.ToInt32(_pageWidths[counter] * scale);
			_scaledPageHeights[counter] = Convert.ToInt32(_pageHeights[counter] * scale);

			_leftColumnWidth=System.Math.Max(_leftColumnWidth,_scaledPageWidths[counter]);
			_rightColumnWidth=System.Math.Max(_rightColumnWidth,_scaledPageWidths[counter+1]);

			// A row starts one gap below the taller page of the row above, measured from that
			// row's shared offset. With heights 792 and 700 above, the next row starts at 802.
			_yOffsets[counter]=_yOffsets[counter-1]+System.Math.Max(_scaledPageHeights[counter-2],_scaledPageHeights[counter-1])+_yDistanceBetweenPages;
			// Both pages of a row share the offset.
			_yOffsets[counter+1]=_yOffsets[counter];
			counter=counter+2;
		}

		int count = _numPages;

		// With an odd count the last page has a row of its own in the left column, below the pair
		// count-3, count-2. For five pages, page 4 sits below pages 2 and 3.
		if ((count%2)==1) {
			if (count>1){
				_scaledPageWidths[count-1]=Convert.ToInt32(_pageWidths[count-1]*scale);
				_scaledPageHeights[count-1]=Convert.ToInt32(_pageHeights[count-1]*scale);
				_leftColumnWidth=System.Math.Max(_leftColumnWidth,_scaledPageWidths[count-1]);
				_yOffsets[count-1]=_yOffsets[count-2]+System.Math.Max(_scaledPageHeights[count-3],_scaledPageHeights[count-2])+_yDistanceBetweenPages;
			}

			// A single page gives its own height plus 10. Five 792-high pages give offsets 0, 0,
			// 802, 802, 1604 and a total of 1604 + 792 + 10 = 2406.
			_totalImageHeight=_yOffsets[count-1]+_scaledPageHeights[count-1]+_yDistanceBetweenPages;
		}
		else {
			// Even count: the last row's taller page plus one gap. Four 792-high pages give
			// offsets 0, 0, 802, 802 and a total of 1604.
			_totalImageHeight=_yOffsets[count-1]+System.Math.Max(_scaledPageHeights[count-1],_scaledPageHeights[count-2])+_yDistanceBetweenPages;
		}

		// Each column gets one outer border, so left + gap + right is the full row width that
		// continuous mode uses.
		_leftColumnWidth=_leftColumnWidth+_pageBorderWidth;
		_rightColumnWidth=_rightColumnWidth+_pageBorderWidth;
	}

	private void layoutCoverPages(float scale){
		// Page 0 is the cover, alone on the first row. After it, pairs run 1-2, 3-4 and so on,
		// with odd indexes on the left and even indexes on the right.
		_scaledPageWidths[0] = Convert.ToInt32(_pageWidths[0] * scale);
		_scaledPageHeights[0] = Convert.ToInt32(_pageHeights[0] * scale);
		_yOffsets[0]=0;
		// This value stands only for a one-page document; the steps below overwrite it otherwise.
		_totalImageHeight=_scaledPageHeights[0]+_yDistanceBetweenPages;

		// Each column starts at half of the cover width less the gap, so left + gap + right is
		// about the cover width when no pair is wider. A cover 612 wide starts each column at 301.
		_leftColumnWidth=(_scaledPageWidths[0]-_xDistanceBetweenPages)/2;
		_rightColumnWidth=(_scaledPageWidths[0]-_xDistanceBetweenPages)/2;

		int counter =2;

		// Each pass completes the pair counter-1, counter.
		while (counter<_numPages){
			_scaledPageWidths[counter]=Convert.ToInt32(_pageWidths[counter] * scale);
			_scaledPageHeights[counter]=Convert.ToInt32(_pageHeights[counter] * scale);
			_scaledPageWidths[counter-1]=Convert.ToInt32(_pageWidths[counter-1] * scale);
			_scaledPageHeights[counter-1]=Convert.ToInt32(_pageHeights[counter-1] * scale);

			_leftColumnWidth=System.Math.Max(_leftColumnWidth,_scaledPageWidths[counter-1]);
			_rightColumnWidth=System.Math.Max(_rightColumnWidth,_scaledPageWidths[counter]);

			// The first pair sits one gap below the cover. Later pairs sit one gap below the
			// taller page of the previous pair, whose left page is counter-3.
			if (counter==2)
				_yOffsets[1]=_scaledPageHeights[0]+_yDistanceBetweenPages;
			else
				_yOffsets[counter-1]=_yOffsets[counter-2]+System.Math.Max(_scaledPageHeights[counter-3],_scaledPageHeights[counter-2])+_yDistanceBetweenPages;

			_yOffsets[counter]=_yOffsets[counter-1];
			counter=counter+2;
		}

		int count = _numPages;

		// With an even count, the last page is left without a partner after the pairs.
		if (count%2==0 && count>1){
			_scaledPageWidths[count-1]=Convert.ToInt32(_pageWidths[count-1]*scale);
			_scaledPageHeights[count-1]=Convert.ToInt32(_pageHeights[count-1]*scale);
			_leftColumnWidth=System.Math.Max(_leftColumnWidth,_scaledPageWidths[count-1]);

			// A lone last page sits below the previous pair, whose left page is count-3. With two
			// pages the row above is the cover alone.
			if (count==2)
				_yOffsets[1]=_scaledPageHeights[0]+_yDistanceBetweenPages;
			else
				_yOffsets[count-1]=_yOffsets[count-3]+System.Math.Max(_scaledPageHeights[count-3],_scaledPageHeights[count-2])+_yDistanceBetweenPages;
		}

		// Four 792-high pages give offsets 0, 802, 802, 1604 and a total of 2406; three give 1604.
		// A single page keeps the height set at the start.
		if (count!=1){
			if (count%2==0)
				_totalImageHeight=_yOffsets[count-1]+_scaledPageHeights[count-1]+_yDistanceBetweenPages;
			else
				_totalImageHeight=_yOffsets[count-1]+System.Math.Max(_scaledPageHeights[count-1],_scaledPageHeights[count-2])+_yDistanceBetweenPages;
		}

		_leftColumnWidth=_leftColumnWidth+_pageBorderWidth;
		_rightColumnWidth=_rightColumnWidth+_pageBorderWidth;
	}

	/// <summary>
	/// Determines the visible part of the page in single page mode.
	/// </summary>
	private void locateSinglePage(ref int scrollX, ref int scrollY) {
		// The page shown is the one whose top is the last offset at or before scrollY. Past every
		// page top, it is the last page.
		int index = -1;

		//get index of relevant page
		for (int i=0;i<_numPages;i++){
			if (scrollY < _yOffsets[i]){
				index = i-1;
				break;
			}
		}
		if (index == -1)
			index = _numPages-1;

		// Horizontal limit for this page alone: a page 918 wide in a viewport 800 wide gives 10 *
		// 2 - 800 + 918 = 138.
		int maxScrollX = _pageBorderWidth * 2 - _viewportBounds.Width + _scaledPageWidths[index];
		if (maxScrollX < 0)
			maxScrollX = 0;
		if (scrollX > maxScrollX)
			scrollX = maxScrollX;

		int offsetInPage = scrollY - _yOffsets[index];
		// Scrolling 1000 down with pages 792 high at offsets 0 and 802 selects page 1 with offset
		// 198, giving a proportion of 0.25.
		_proportion = (float)offsetInPage / _scaledPageHeights[index];

		int border = _pageBorderWidth;
		int viewRight = _viewportBounds.Width + scrollX;
		int pageWidth = _scaledPageWidths[index];
		int sourceX, visibleWidth, targetX;

		// Page and both borders fit: the page is centered and shown whole. scrollX has already
		// been clamped to 0.
		if (border * 2 + pageWidth <= _viewportBounds.Width) {
			sourceX = 0;
			visibleWidth = pageWidth;
			targetX = (_viewportBounds.Width - _scaledPageWidths[index]) / 2;
		}
		else if (scrollX <= border) {
			sourceX = 0;
			visibleWidth = System.Math.Min(viewRight - border, pageWidth);
			targetX = border - scrollX;
		}
		else {
			// Past the border, the page is clipped on the left by scrollX minus the border.
			sourceX = scrollX - border;
			visibleWidth = pageWidth - sourceX;
			if (visibleWidth > _viewportBounds.Width)
				visibleWidth = _viewportBounds.Width;
			targetX = 0;
		}

		// The view may reach the page bottom plus one gap but never the next page, so single page
		// mode shows one page at a time. A page 792 high in a viewport 600 high allows offsets up
		// to 202, and scrollY is pulled back to match.
		int maxOffset = _yDistanceBetweenPages + _scaledPageHeights[index] - _viewportBounds.Height;
		if (maxOffset < 0)
			maxOffset = 0;
		if (offsetInPage > maxOffset) {
			offsetInPage = maxOffset;
			scrollY = _yOffsets[index] + maxOffset;
		}

		// Half a gap sits above the page when the view is at its top.
		int targetY = _yDistanceBetweenPages / 2;
		int viewBottom = _viewportBounds.Height + offsetInPage;
		int pageHeight = _scaledPageHeights[index];
		int sourceY, visibleHeight;

		// The whole page with its gap fits: it is centered, and scrollY snaps to the page top.
		if (_yDistanceBetweenPages + pageHeight <= _viewportBounds.Height) {
			targetY = (_viewportBounds.Height - pageHeight) / 2;
			sourceY = 0;
			visibleHeight = pageHeight;
			scrollY = _yOffsets[index];
		}
		else if (offsetInPage <= targetY) {
			sourceY = 0;
			visibleHeight = viewBottom - targetY;
			targetY = targetY - offsetInPage;
			if (visibleHeight > pageHeight)
				visibleHeight = pageHeight;
		}
		else {
			// Offset 100 takes source rows from 95 and shows 697 of them, cut to 600.
			sourceY = offsetInPage - targetY;
			visibleHeight = pageHeight - sourceY;
			targetY = 0;
			if (visibleHeight > _viewportBounds.Height)
				visibleHeight = _viewportBounds.Height;
		}

		// The list is rebuilt on every call; it stays empty when no part of the page is in view.
		_viewingLocations.Clear();

		if (visibleWidth > 0 && visibleHeight > 0) {
			// Scale from document units to this scaled page, taken per page because the scaled
			// sizes were rounded.
			float pageScale = (float)_scaledPageWidths[index] / _pageWidths[index];

			_viewingLocations.Add(new PageLayoutItem(index, new Point(sourceX, sourceY), new Point(targetX, targetY), new System.Drawing.Size(visibleWidth, visibleHeight), pageScale));
		}

		this._topPageIndex = index;
		// Single page mode has no second page, so the middle index is -1.
		this._middlePageIndex = -1;
		this._bottomPageIndex = index;
		// The reported row covers one page plus its gap and borders, with one page per row.
		updateViewChange(_scaledPageHeights[index] + _yDistanceBetweenPages, scrollY, _scaledPageWidths[index] + _pageBorderWidth * 2, false, 1);
	}

	/// <summary>
	/// Determines the visible parts of the pages in facing pages mode.
	/// </summary>
	private void locateFacingPages(ref int scrollX, ref int scrollY) {
		// Both flags start true. findFacingRow and the compute methods clear a flag for a page
		// that is absent or out of view.
		bool firstVisible = true;
		bool secondVisible = true;
		int firstIndex = -1;
		int secondIndex = -1;
		int sourceX1 = 0, sourceX2 = 0, sourceY1 = 0, sourceY2 = 0;
		int width1 = 0, width2 = 0, height1 = 0, height2 = 0;
		int targetX = 0, targetY1 = 0, targetY2 = 0;
		int rowWidth, rowHeight;

		findFacingRow(ref firstVisible, ref secondVisible, ref firstIndex, ref secondIndex, scrollY);
		// Proportion within the row's first page, taken before computeVertical clamps scrollY.
		_proportion = (float)(scrollY - _yOffsets[firstIndex]) / _scaledPageHeights[firstIndex];

		if (secondIndex != -1) {
			rowWidth = _pageBorderWidth * 2 + (_scaledPageWidths[secondIndex] + _scaledPageWidths[firstIndex]) + _xDistanceBetweenPages;
			rowHeight = System.Math.Max(_scaledPageHeights[firstIndex], _scaledPageHeights[secondIndex]) + _yDistanceBetweenPages;
		}
		else {
			// A lone last page is given the width of two such pages, so it keeps the left slot it
			// would have in a pair.
			rowWidth = (_scaledPageWidths[firstIndex] + _pageBorderWidth) * 2 + _xDistanceBetweenPages;
			rowHeight = _scaledPageHeights[firstIndex] + _yDistanceBetweenPages;
		}

		// Horizontal first, then vertical; both may clamp the ref scroll values the caller gets
		// back. The flags are passed second first, matching the parameter order.
		computeHorizontal(ref secondVisible, ref firstVisible, ref sourceX1, ref sourceX2, ref width1, ref width2, _xDistanceBetweenPages, firstIndex, secondIndex, ref scrollX, ref targetX, false, rowWidth);
		computeVertical(ref secondVisible, ref firstVisible, ref sourceY1, ref sourceY2, ref height1, ref height2, _yDistanceBetweenPages, firstIndex, secondIndex, ref scrollY, ref targetY1, ref targetY2);

		this._viewingLocations.Clear();
		// targetX is where the first page goes. The second goes a gap plus the first's visible
		// width further right; computeHorizontal sets targetX so this sum lands on the second
		// page's position.
		int x = targetX;

		if (firstVisible) {
			if (width1 > 0 && height1 > 0) {
				float pageScale = (float)_scaledPageWidths[firstIndex] / _pageWidths[firstIndex];
				PageLayoutItem first = new PageLayoutItem(firstIndex, new System.Drawing.Point(sourceX1, sourceY1), new System.Drawing.Point(x, targetY1), new System.Drawing.Size(width1, height1), pageScale);
				this._viewingLocations.Add(first);
			}
		}
		if (secondVisible) {
			// The gap is added also when the first page is scrolled out of view vertically.
			x = _xDistanceBetweenPages + width1 + x;
			if (width2 > 0 && height2 > 0) {
				float pageScale = (float)_scaledPageWidths[secondIndex] / _pageWidths[secondIndex];
				PageLayoutItem second = new PageLayoutItem(secondIndex, new System.Drawing.Point(sourceX2, sourceY2), new System.Drawing.Point(x, targetY2), new System.Drawing.Size(width2, height2), pageScale);
				this._viewingLocations.Add(second);
			}
		}
		this._topPageIndex = firstIndex;
		this._middlePageIndex = secondIndex;
		this._bottomPageIndex = firstIndex;
		if (secondIndex != -1) {
			this._bottomPageIndex = secondIndex;
		}
		// Two pages per row, not cover mode.
		updateViewChange(rowHeight, scrollY, rowWidth, false, 2);
	}

	/// <summary>
	/// Determines the visible parts of the pages in facing pages mode with a single cover page.
	/// </summary>
	private void locateCoverPages(ref int scrollX, ref int scrollY) {
		bool firstVisible = true;
		bool secondVisible = true;
		int firstIndex = -1;
		int secondIndex = -1;
		int sourceX1 = 0, sourceX2 = 0, sourceY1 = 0, sourceY2 = 0;
		int width1 = 0, width2 = 0, height1 = 0, height2 = 0;
		int targetX = 0, targetY1 = 0, targetY2 = 0;
		int rowWidth, rowHeight;

		findCoverRow(ref firstVisible, ref secondVisible, ref firstIndex, ref secondIndex, scrollY);
		_proportion = (float)(scrollY - _yOffsets[firstIndex]) / _scaledPageHeights[firstIndex];

		// The cover row holds page 0 alone, so its width counts only the cover and its borders,
		// unlike a lone last page, which is sized as a pair.
		if (firstIndex == 0) {
			rowWidth = this._pageBorderWidth * 2 + _scaledPageWidths[0];
			rowHeight = _scaledPageHeights[0] + _yDistanceBetweenPages;
		}
		else if (secondIndex != -1) {
			rowWidth = this._pageBorderWidth * 2 + (_scaledPageWidths[secondIndex] + _scaledPageWidths[firstIndex]) + _xDistanceBetweenPages;
			rowHeight = System.Math.Max(_scaledPageHeights[firstIndex], _scaledPageHeights[secondIndex]) + _yDistanceBetweenPages;
		}
		else {
			rowWidth = (_scaledPageWidths[firstIndex] + _pageBorderWidth) * 2 + _xDistanceBetweenPages;
			rowHeight = _scaledPageHeights[firstIndex] + _yDistanceBetweenPages;
		}

		computeHorizontal(ref secondVisible, ref firstVisible, ref sourceX1, ref sourceX2, ref width1, ref width2, _xDistanceBetweenPages, firstIndex, secondIndex, ref scrollX, ref targetX, true, rowWidth);
		computeVertical(ref secondVisible, ref firstVisible, ref sourceY1, ref sourceY2, ref height1, ref height2, _yDistanceBetweenPages, firstIndex, secondIndex, ref scrollY, ref targetY1, ref targetY2);

		this._viewingLocations.Clear();
		int x = targetX;

		if (firstVisible) {
			if (width1 > 0 && height1 > 0) {
				float pageScale = (float)_scaledPageWidths[firstIndex] / _pageWidths[firstIndex];
				PageLayoutItem first = new PageLayoutItem(firstIndex, new System.Drawing.Point(sourceX1, sourceY1), new System.Drawing.Point(x, targetY1), new System.Drawing.Size(width1, height1), pageScale);
				this._viewingLocations.Add(first);
			}
		}
		if (secondVisible) {
			x = _xDistanceBetweenPages + width1 + x;
			if (width2 > 0 && height2 > 0) {
				float pageScale = (float)_scaledPageWidths[secondIndex] / _pageWidths[secondIndex];
				PageLayoutItem second = new PageLayoutItem(secondIndex, new System.Drawing.Point(sourceX2, sourceY2), new System.Drawing.Point(x, targetY2), new System.Drawing.Size(width2, height2), pageScale);
				this._viewingLocations.Add(second);
			}
		}
		this._bottomPageIndex = firstIndex;
		if (secondIndex != -1) {
			this._bottomPageIndex = secondIndex;
		}
		this._topPageIndex = firstIndex;
		this._middlePageIndex = secondIndex;
		// Cover mode flag set, two pages per row.
		updateViewChange(rowHeight, scrollY, rowWidth, true, 2);
	}

	/// <summary>
	/// Determines the visible parts of the pages in the continuous facing modes: the rows from the
	/// scroll position down to the viewport bottom, aligned on the columns.
	/// </summary>
	private void locateContinuousPages(ref int scrollX, ref int scrollY, bool coverMode) {
		bool firstVisible = true;
		bool secondVisible = true;
		int firstIndex = -1;
		int secondIndex = -1;
		// Each column already holds its outer border.
		int rowWidth = _leftColumnWidth + _xDistanceBetweenPages + _rightColumnWidth;

		// Past the end the position is pulled back, so the last row ends at the viewport bottom.
		int maxScrollY = _totalImageHeight - _viewportBounds.Height;
		// With a total height of 2406 and a viewport 600 high, scrollY is held at 1806 or less.
		if (maxScrollY < 0)
			maxScrollY = 0;
		if (scrollY > maxScrollY)
			scrollY = maxScrollY;

		if (coverMode)
			findCoverRow(ref firstVisible, ref secondVisible, ref firstIndex, ref secondIndex, scrollY);
		else
			findFacingRow(ref firstVisible, ref secondVisible, ref firstIndex, ref secondIndex, scrollY);
		// The first row gives the proportion, the top and middle page and the reported row height.
		_proportion = (float)(scrollY - _yOffsets[firstIndex]) / _scaledPageHeights[firstIndex];
		this._topPageIndex = firstIndex;
		this._middlePageIndex = secondIndex;
		int rowHeight = _scaledPageHeights[firstIndex] + _yDistanceBetweenPages;
		if (secondIndex != -1)
			rowHeight = System.Math.Max(_scaledPageHeights[firstIndex], _scaledPageHeights[secondIndex]) + _yDistanceBetweenPages;

		this._viewingLocations.Clear();
		// rowY is the scroll position for the first row and each later row's top, so every later
		// row is shown from its start.
		int rowY = scrollY;
		// usedHeight is how far down the viewport the rows placed so far reach. The loop stops
		// when it reaches the viewport height or when the pages run out.
		int usedHeight = 0;

		while (usedHeight < _viewportBounds.Height && firstIndex < _numPages) {
			int sourceX1 = 0, sourceX2 = 0, sourceY1 = 0, sourceY2 = 0;
			int width1 = 0, width2 = 0, height1 = 0, height2 = 0;
			int targetX = 0, targetY1 = 0, targetY2 = 0, bottomGap = 0;

			computeHorizontalAligned(ref secondVisible, ref firstVisible, ref sourceX1, ref sourceX2, ref width1, ref width2, firstIndex, secondIndex, ref scrollX, ref targetX, coverMode, rowWidth);
			// The vertical pass gets only the viewport height still free, so the last row is cut
			// off at the viewport bottom.
			computeVerticalCentered(ref secondVisible, ref firstVisible, ref sourceY1, ref sourceY2, ref height1, ref height2, _yDistanceBetweenPages, firstIndex, secondIndex, rowY, _viewportBounds.Height - usedHeight, ref targetY1, ref targetY2, ref bottomGap);

			int x = targetX;
			if (firstVisible && width1 > 0 && height1 > 0) {
				float pageScale = (float)_scaledPageWidths[firstIndex] / _pageWidths[firstIndex];
				// Target y is shifted by the height already used, which places this row under the
				// previous one.
				this._viewingLocations.Add(new PageLayoutItem(firstIndex, new System.Drawing.Point(sourceX1, sourceY1), new System.Drawing.Point(x, usedHeight + targetY1), new System.Drawing.Size(width1, height1), pageScale));
			}
			if (secondVisible) {
				x = _xDistanceBetweenPages + width1 + x;
				if (width2 > 0 && height2 > 0) {
					float pageScale = (float)_scaledPageWidths[secondIndex] / _pageWidths[secondIndex];
					this._viewingLocations.Add(new PageLayoutItem(secondIndex, new System.Drawing.Point(sourceX2, sourceY2), new System.Drawing.Point(x, usedHeight + targetY2), new System.Drawing.Size(width2, height2), pageScale));
				}
			}

			this._bottomPageIndex = firstIndex;
			if (secondIndex != -1)
				this._bottomPageIndex = secondIndex;
			// The first page's top space, visible height and bottom gap add up to the height the
			// row takes in the viewport. A full row 802 high whose first page is 792 high adds 5 +
			// 792 + 5 = 802.
			usedHeight = usedHeight + targetY1 + height1 + bottomGap;

			// The next row starts at the page after this row's last page, at its row top.
			firstIndex = this._bottomPageIndex + 1;
			// After the first row, rows always pair consecutive pages in both facing and cover
			// modes, so the page after the last one placed starts the next row.
			secondIndex = firstIndex + 1 < _numPages ? firstIndex + 1 : -1;
			firstVisible = true;
			secondVisible = secondIndex != -1;
			if (firstIndex < _numPages)
				rowY = _yOffsets[firstIndex];
		}
		// ViewChange reports the first row's height and the full two-column width.
		updateViewChange(rowHeight, scrollY, rowWidth, coverMode, 2);
	}

	/// <summary>
	/// Determines the horizontal parts of a row of pages placed from the left border.
	/// </summary>
	private void computeHorizontal(ref bool secondVisible, ref bool firstVisible, ref int sourceX1, ref int sourceX2, ref int width1, ref int width2, int gap, int firstIndex, int secondIndex, ref int scrollX, ref int targetX, bool coverMode, int rowWidth) {
		int border = this._pageBorderWidth;
		int firstEnd = this._scaledPageWidths[firstIndex] + border;
		// Positions are measured from the row's left edge: the first page spans from the border to
		// firstEnd, and the second starts one gap later. Border 10, a first page 600 wide and gap
		// 10 give firstEnd 610 and secondStart 620.
		int secondStart = firstEnd + gap;
		int viewRight = this._viewportBounds.Width + scrollX;
		// scrollX is clamped so the row's right edge never passes the viewport's right edge.
		int maxScroll = rowWidth - this._viewportBounds.Width;
		if (maxScroll < 0)
			maxScroll = 0;
		if (scrollX > maxScroll)
			scrollX = maxScroll;

		// The cover row holds only page 0, placed by the same three cases as single page mode.
		if (coverMode && firstIndex == 0) {
			secondVisible = false;
			if (rowWidth < this._viewportBounds.Width) {
				sourceX1 = 0;
				width1 = this._scaledPageWidths[0];
				targetX = (this._viewportBounds.Width - this._scaledPageWidths[0]) / 2;
			}
			else if (scrollX <= border) {
				sourceX1 = 0;
				width1 = System.Math.Min(viewRight - border, this._scaledPageWidths[0]);
				targetX = this._pageBorderWidth - scrollX;
			}
			else {
				sourceX1 = scrollX - border;
				width1 = this._scaledPageWidths[0] - sourceX1;
				if (width1 > this._viewportBounds.Width)
					width1 = this._viewportBounds.Width;
				targetX = 0;
			}
		}
		else if (rowWidth < this._viewportBounds.Width) {
			sourceX1 = 0;
			width1 = this._scaledPageWidths[firstIndex];
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = this._scaledPageWidths[secondIndex];
			}
			targetX = this._pageBorderWidth + (this._viewportBounds.Width - rowWidth) / 2;
		}
		else if (viewRight <= secondStart) {
			secondVisible = false;
			if (scrollX <= border) {
				sourceX1 = 0;
				width1 = System.Math.Min(viewRight - border, this._scaledPageWidths[firstIndex]);
				targetX = this._pageBorderWidth - scrollX;
			}
			else {
				sourceX1 = scrollX - this._pageBorderWidth;
				width1 = this._scaledPageWidths[firstIndex] - sourceX1;
				targetX = 0;
				if (width1 > this._viewportBounds.Width)
					width1 = this._viewportBounds.Width;
			}
		}
		else if (scrollX > firstEnd && secondIndex != -1) {
			width1 = 0;
			// Both pages are out on the left, so nothing shows.
			if (scrollX > this._scaledPageWidths[secondIndex] + secondStart) {
				secondVisible = false;
				width2 = 0;
				targetX = this._viewportBounds.Width;
			}
			else if (scrollX <= secondStart) {
				sourceX2 = 0;
				width2 = viewRight - secondStart;
				targetX = firstEnd - scrollX;
				if (width2 > this._scaledPageWidths[secondIndex])
					width2 = this._scaledPageWidths[secondIndex];
			}
			else {
				sourceX2 = scrollX - secondStart;
				width2 = this._scaledPageWidths[secondIndex] - sourceX2;
				// Second page clipped on the left; -gap makes it land at x = 0.
				targetX = -gap;
				if (width2 > this._viewportBounds.Width)
					width2 = this._viewportBounds.Width;
			}
		}
		else if (scrollX > border) {
			sourceX1 = scrollX - border;
			width1 = this._scaledPageWidths[firstIndex] - sourceX1;
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = System.Math.Min(viewRight - secondStart, this._scaledPageWidths[secondIndex]);
			}
			targetX = 0;
		}
		else {
			// The row starts within the view. With the values above, scrollX 0 and a viewport 800
			// wide, the first page lands at 10 with width 600 and the second at 620 with width
			// min(180, its width).
			targetX = this._pageBorderWidth - scrollX;
			sourceX1 = 0;
			width1 = this._scaledPageWidths[firstIndex];
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = System.Math.Min(viewRight - secondStart, this._scaledPageWidths[secondIndex]);
			}
		}
	}

	/// <summary>
	/// Determines the horizontal parts of a row of pages aligned on the left column.
	/// </summary>
	private void computeHorizontalAligned(ref bool secondVisible, ref bool firstVisible, ref int sourceX1, ref int sourceX2, ref int width1, ref int width2, int firstIndex, int secondIndex, ref int scrollX, ref int targetX, bool coverMode, int rowWidth) {
		// The first page is right-aligned to the inner edge of the left column, so the pages of
		// every row meet at the same gap. A left column 622 wide with a first page 600 wide puts
		// that page at 22, firstEnd at 622 and the second page at 632.
		int firstStart = _leftColumnWidth - _scaledPageWidths[firstIndex];
		targetX = firstStart;
		int pageStart = firstStart;
		int firstEnd = _scaledPageWidths[firstIndex] + firstStart;
		int secondStart = this._xDistanceBetweenPages + firstEnd;
		int viewRight = this._viewportBounds.Width + scrollX;
		int maxScroll = rowWidth - this._viewportBounds.Width;
		if (maxScroll < 0)
			maxScroll = 0;
		if (scrollX > maxScroll)
			scrollX = maxScroll;

		if (coverMode && firstIndex == 0) {
			secondVisible = false;
			// The cover is centered in the full two-column row width rather than aligned to a
			// column.
			targetX = (rowWidth - _scaledPageWidths[0]) / 2;
			pageStart = targetX;
			firstEnd = _scaledPageWidths[0] + targetX;
			if (rowWidth < this._viewportBounds.Width) {
				sourceX1 = 0;
				width1 = _scaledPageWidths[0];
				targetX = (this._viewportBounds.Width - _scaledPageWidths[0]) / 2;
			}
			else if (viewRight > targetX && scrollX <= firstEnd) {
				if (scrollX <= pageStart) {
					sourceX1 = 0;
					width1 = System.Math.Min(viewRight - pageStart, _scaledPageWidths[0]);
					targetX = targetX - scrollX;
				}
				else {
					sourceX1 = scrollX - pageStart;
					width1 = _scaledPageWidths[0] - sourceX1;
					if (width1 > this._viewportBounds.Width)
						width1 = this._viewportBounds.Width;
					targetX = 0;
				}
			}
			else {
				firstVisible = false;
				width1 = 0;
				targetX = this._viewportBounds.Width;
			}
		}
		else if (rowWidth < this._viewportBounds.Width) {
			sourceX1 = 0;
			width1 = _scaledPageWidths[firstIndex];
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = _scaledPageWidths[secondIndex];
			}
			// The whole row fits: the row is centered in the viewport, and the first page keeps
			// its right alignment in the left column.
			targetX = (this._viewportBounds.Width - rowWidth) / 2 - _scaledPageWidths[firstIndex] + _leftColumnWidth;
		}
		else if (viewRight <= secondStart) {
			secondVisible = false;
			// Because the first page is offset inside its column, it can also start right of the
			// view or end left of it, and is then marked hidden.
			if (scrollX <= firstEnd && viewRight > targetX) {
				if (scrollX <= pageStart) {
					sourceX1 = 0;
					width1 = System.Math.Min(viewRight - pageStart, _scaledPageWidths[firstIndex]);
					targetX = targetX - scrollX;
				}
				else {
					sourceX1 = scrollX - pageStart;
					width1 = _scaledPageWidths[firstIndex] - sourceX1;
					targetX = 0;
					if (width1 > this._viewportBounds.Width)
						width1 = this._viewportBounds.Width;
				}
			}
			else {
				firstVisible = false;
				targetX = this._viewportBounds.Width;
			}
		}
		else if (scrollX > firstEnd && secondIndex != -1) {
			width1 = 0;
			if (scrollX > _scaledPageWidths[secondIndex] + secondStart) {
				secondVisible = false;
				width2 = 0;
				targetX = this._viewportBounds.Width;
			}
			else if (scrollX <= secondStart) {
				sourceX2 = 0;
				width2 = viewRight - secondStart;
				targetX = firstEnd - scrollX;
				if (width2 > _scaledPageWidths[secondIndex])
					width2 = _scaledPageWidths[secondIndex];
			}
			else {
				sourceX2 = scrollX - secondStart;
				width2 = _scaledPageWidths[secondIndex] - sourceX2;
				targetX = -this._xDistanceBetweenPages;
				if (width2 > this._viewportBounds.Width)
					width2 = this._viewportBounds.Width;
			}
		}
		else if (scrollX > pageStart) {
			sourceX1 = scrollX - pageStart;
			width1 = _scaledPageWidths[firstIndex] - sourceX1;
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = System.Math.Min(viewRight - secondStart, _scaledPageWidths[secondIndex]);
			}
			targetX = 0;
		}
		else {
			targetX = targetX - scrollX;
			sourceX1 = 0;
			width1 = _scaledPageWidths[firstIndex];
			if (secondIndex != -1) {
				sourceX2 = 0;
				width2 = System.Math.Min(viewRight - secondStart, _scaledPageWidths[secondIndex]);
			}
		}
	}

	/// <summary>
	/// Determines the vertical parts of a row of pages centered in the viewport.
	/// </summary>
	private void computeVerticalCentered(ref bool secondVisible, ref bool firstVisible, ref int sourceY1, ref int sourceY2, ref int height1, ref int height2, int gap, int firstIndex, int secondIndex, int scrollY, int viewHeight, ref int targetY1, ref int targetY2, ref int bottomGap) {
		// From here, scrollY is the offset into this row, and viewBottom is the lowest row offset
		// visible within the remaining height viewHeight.
		scrollY = scrollY - _yOffsets[firstIndex];
		int viewBottom = scrollY + viewHeight;
		int rowHeight;

		if (secondIndex != -1 && secondIndex < _numPages) {
			rowHeight = System.Math.Max(_scaledPageHeights[firstIndex], _scaledPageHeights[secondIndex]) + _yDistanceBetweenPages;
		}
		else {
			rowHeight = _scaledPageHeights[firstIndex] + _yDistanceBetweenPages;
		}

		// The whole image is shorter than the viewport: the first row is placed whole, and half
		// the leftover height is added above its pages, which centers the image.
		if (_totalImageHeight < this._viewportBounds.Height && firstIndex == 0) {
			height2 = 0;
			if (secondIndex != -1 && secondIndex < _numPages) {
				sourceY2 = 0;
				height2 = _scaledPageHeights[secondIndex];
				targetY2 = (rowHeight - _scaledPageHeights[secondIndex]) / 2 + (this._viewportBounds.Height - _totalImageHeight) / 2;
			}
			sourceY1 = 0;
			height1 = _scaledPageHeights[0];
			targetY1 = (rowHeight - _scaledPageHeights[0]) / 2 + (this._viewportBounds.Height - _totalImageHeight) / 2;
			// bottomGap holds only the row's own space below the page. The centering shift is
			// already in targetY1, so usedHeight carries it down to the later rows.
			bottomGap = (rowHeight - _scaledPageHeights[0]) / 2;
		}
		else {
			if (secondIndex != -1 && secondIndex < _numPages) {
				// Each page is centered in its row, so the taller page sits half a gap below the
				// row top. Row height 802 with pages 792 and 700 high gives offsets 5 and 51.
				int offset2 = (rowHeight - _scaledPageHeights[secondIndex]) / 2;
				targetY2 = offset2;
				if (offset2 < viewBottom && scrollY <= _scaledPageHeights[secondIndex] + offset2) {
					if (scrollY < offset2) {
						sourceY2 = 0;
						height2 = viewBottom - targetY2;
						targetY2 = targetY2 - scrollY;
						if (height2 > _scaledPageHeights[secondIndex])
							height2 = _scaledPageHeights[secondIndex];
					}
					else {
						sourceY2 = scrollY - offset2;
						height2 = _scaledPageHeights[secondIndex] - sourceY2;
						targetY2 = 0;
						if (height2 > viewHeight)
							height2 = viewHeight;
					}
				}
				else {
					secondVisible = false;
					height2 = 0;
					// For a hidden second page, targetY2 records the rest of the row or the
					// remaining height, whichever is less.
					targetY2 = System.Math.Min(rowHeight - scrollY, viewHeight);
				}
			}

			int offset1 = (rowHeight - _scaledPageHeights[firstIndex]) / 2;
			targetY1 = offset1;
			// The first page starts at or below the remaining viewport bottom. It is hidden and
			// the row takes all the remaining height, which ends the caller's loop.
			if (offset1 >= viewBottom) {
				firstVisible = false;
				height1 = 0;
				targetY1 = viewHeight;
				bottomGap = 0;
			}
			else if (scrollY > _scaledPageHeights[firstIndex] + offset1) {
				firstVisible = false;
				height1 = 0;
				targetY1 = 0;
				bottomGap = rowHeight - scrollY;
				if (bottomGap > viewHeight)
					bottomGap = viewHeight;
			}
			else if (scrollY < offset1) {
				sourceY1 = 0;
				height1 = viewBottom - targetY1;
				bottomGap = 0;
				if (height1 > _scaledPageHeights[firstIndex]) {
					height1 = _scaledPageHeights[firstIndex];
					bottomGap = rowHeight - targetY1 - _scaledPageHeights[firstIndex];
				}
				targetY1 = targetY1 - scrollY;
			}
			else {
				sourceY1 = scrollY - offset1;
				height1 = _scaledPageHeights[firstIndex] - sourceY1;
				bottomGap = rowHeight - targetY1 - _scaledPageHeights[firstIndex];
				targetY1 = 0;
				// A page taller than the remaining height fills it, with no gap below.
				if (height1 > viewHeight) {
					height1 = viewHeight;
					bottomGap = 0;
				}
			}
		}
	}

	/// <summary>
	/// Finds the row of pages at the vertical position in facing pages mode with a single cover page.
	/// </summary>
	private void findCoverRow(ref bool firstVisible, ref bool secondVisible, ref int firstIndex, ref int secondIndex, int scrollY) {
		firstIndex = -1;
		secondIndex = -1;
		firstVisible = true;
		secondVisible = true;
		int count = _numPages;

		if (count == 1) {
			firstIndex = 0;
			secondVisible = false;
		}
		else {
			// i steps over 0, 2, 4, the last page of each row so far. When scrollY is above the
			// top of the row starting at page i+1, the row holds pages i-1 and i, and i = 0 means
			// the cover row. Five 792-high pages at 0, 802, 802, 1604, 1604 with scrollY 900 give
			// pages 1 and 2.
			for (int i = 0; i <= count - 2; i = i + 2) {
				if (scrollY < _yOffsets[i + 1]) {
					firstIndex = i - 1;
					secondIndex = i;
					if (firstIndex == -1) {
						firstIndex = 0;
						secondIndex = -1;
						secondVisible = false;
					}
					break;
				}
			}
		}

		// Past the last row's top: an even count ends with a lone page, an odd count with a pair.
		if (firstIndex == -1) {
			if (count % 2 == 0) {
				firstIndex = count - 1;
				secondVisible = false;
			}
			else {
				firstIndex = count - 2;
				secondIndex = _numPages - 1;
			}
		}

		// A hidden second page is always reported as -1.
		if (!secondVisible)
			secondIndex = -1;
	}

	/// <summary>
	/// Finds the row of pages at the vertical position in facing pages mode.
	/// </summary>
	private void findFacingRow(ref bool firstVisible, ref bool secondVisible, ref int firstIndex, ref int secondIndex, int scrollY) {
		firstIndex = -1;
		secondIndex = -1;
		firstVisible = true;
		secondVisible = true;
		int count = this._numPages;

		if (count == 1) {
			firstIndex = 0;
			secondVisible = false;
		}
		else if (count == 2) {
			firstIndex = 0;
			secondIndex = 1;
		}
		else {
			// Checks the tops of rows 2-3, 4-5 and so on; the first row top lying below scrollY
			// means scrollY is in the row before it. Five pages at 0, 0, 802, 802, 1604 with
			// scrollY 1000 give pages 2 and 3.
			for (int i = 0; i <= count - 3; i = i + 2) {
				if (scrollY < _yOffsets[i + 2]) {
					firstIndex = i;
					secondIndex = i + 1;
					break;
				}
			}
		}

		if (firstIndex == -1) {
			// Past the last row top: an odd count ends with a lone page, an even count with the
			// last pair.
			if (count % 2 == 1) {
				firstIndex = count - 1;
				secondVisible = false;
			}
			else {
				firstIndex = count - 2;
				secondIndex = this._numPages - 1;
			}
		}

		if (!secondVisible)
			secondIndex = -1;
	}

	/// <summary>
	/// Determines the vertical parts of a row of pages.
	/// </summary>
	private void computeVertical(ref bool secondVisible, ref bool firstVisible, ref int sourceY1, ref int sourceY2, ref int height1, ref int height2, int gap, int firstIndex, int secondIndex, ref int scrollY, ref int targetY1, ref int targetY2) {
		// viewBottom is measured from the row top.
		int viewBottom = this._viewportBounds.Height + scrollY - _yOffsets[firstIndex];
		int rowHeight;

		if (secondIndex != -1) {
			rowHeight = System.Math.Max(_scaledPageHeights[firstIndex], _scaledPageHeights[secondIndex]) + _yDistanceBetweenPages;
		}
		else {
			rowHeight = _scaledPageHeights[firstIndex] + _yDistanceBetweenPages;
		}

		// Facing rows scroll as separate screens. The offset into the row is held to the row
		// height less the viewport height, and scrollY is pulled back to match. When the viewport
		// is taller than the row, this limit is negative, but the fitting branch below resets
		// scrollY to the row top.
		int offsetInRow = scrollY - _yOffsets[firstIndex];
		int maxOffset = rowHeight - this._viewportBounds.Height;
		if (offsetInRow > maxOffset) {
			offsetInRow = maxOffset;
			scrollY = _yOffsets[firstIndex] + maxOffset;
		}

		// Each page is centered in the row, with half the spare row height above it.
		targetY1 = (rowHeight - _scaledPageHeights[firstIndex]) / 2;

		if (secondIndex != -1 && secondIndex < this._numPages) {
			targetY2 = (rowHeight - _scaledPageHeights[secondIndex]) / 2;
			// The row fits the viewport, so each page is centered in the viewport instead of in
			// the row.
			if (this._viewportBounds.Height >= rowHeight) {
				sourceY2 = 0;
				height2 = _scaledPageHeights[secondIndex];
				targetY2 = (this._viewportBounds.Height - _scaledPageHeights[secondIndex]) / 2;
			}
			else {
				int offset2 = targetY2;
				if (offset2 < viewBottom && offsetInRow <= _scaledPageHeights[secondIndex] + offset2) {
					if (offsetInRow < offset2) {
						sourceY2 = 0;
						height2 = viewBottom - targetY2;
						targetY2 = targetY2 - offsetInRow;
						if (height2 > _scaledPageHeights[secondIndex])
							height2 = _scaledPageHeights[secondIndex];
					}
					else {
						sourceY2 = offsetInRow - offset2;
						height2 = _scaledPageHeights[secondIndex] - sourceY2;
						targetY2 = 0;
						if (height2 > this._viewportBounds.Height)
							height2 = this._viewportBounds.Height;
					}
				}
				else {
					// Second page out of view; its target is pushed to the viewport bottom.
					secondVisible = false;
					targetY2 = this._viewportBounds.Height;
				}
			}
		}

		if (this._viewportBounds.Height >= rowHeight) {
			targetY1 = (this._viewportBounds.Height - _scaledPageHeights[firstIndex]) / 2;
			sourceY1 = 0;
			height1 = _scaledPageHeights[firstIndex];
			// The row fits, so scrollY snaps to the row top and the row cannot scroll.
			scrollY = _yOffsets[firstIndex];
		}
		else {
			int offset1 = targetY1;
			// The page is partly visible when its top is above the view bottom and the view top is
			// not below its bottom.
			if (offset1 < viewBottom && offsetInRow <= _scaledPageHeights[firstIndex] + offset1) {
				if (offsetInRow <= offset1) {
					sourceY1 = 0;
					height1 = viewBottom - targetY1;
					targetY1 = targetY1 - offsetInRow;
					if (height1 > _scaledPageHeights[firstIndex])
						height1 = _scaledPageHeights[firstIndex];
				}
				else {
					sourceY1 = offsetInRow - offset1;
					height1 = _scaledPageHeights[firstIndex] - sourceY1;
					targetY1 = 0;
					if (height1 > this._viewportBounds.Height)
						height1 = this._viewportBounds.Height;
				}
			}
			else {
				firstVisible = false;
				targetY1 = this._viewportBounds.Height;
			}
		}
	}
}
