using System;

namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// The row at the top of the view after a scroll: its height and width, the vertical position,
    /// whether the cover layout is in use, and how many pages a row holds.
    /// </summary>
    internal class ViewChangeArgs : EventArgs {
        private int _RowHeight;
        private int _VerticalPosition;
        private int _RowWidth;
        private bool _IsCoverMode;
        private int _PagesPerRow;

        internal ViewChangeArgs(int rowHeight, int verticalPosition, int rowWidth, bool isCoverMode, int pagesPerRow) {
            _RowHeight = rowHeight;
            _VerticalPosition = verticalPosition;
            _RowWidth = rowWidth;
            _IsCoverMode = isCoverMode;
            _PagesPerRow = pagesPerRow;
        }

        internal int RowHeight {
            get {
                return _RowHeight;
            }
        }
        internal int VerticalPosition {
            get {
                return _VerticalPosition;
            }
        }
        internal int RowWidth {
            get {
                return _RowWidth;
            }
        }
        internal bool IsCoverMode {
            get {
                return _IsCoverMode;
            }
        }
        internal int PagesPerRow {
            get {
                return _PagesPerRow;
            }
        }
    }
}
