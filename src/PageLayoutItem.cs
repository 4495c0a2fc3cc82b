using System.Drawing;

namespace ceTe.DynamicPDF.Viewer {

    /// <summary>
    /// One visible part of a page: Size pixels taken at Source in the scaled page and drawn at
    /// Destination in the client area. Scale is the page's scaled width over its original width.
    /// </summary>
    internal class PageLayoutItem {
        private int _PageIndex;
        private Point _Source;
        private Point _Destination;
        private Size _Size;
        private float _Scale;

        internal PageLayoutItem(int pageIndex, Point source, Point destination, Size size, float scale) {
            _PageIndex = pageIndex;
            _Source = source;
            _Destination = destination;
            _Size = size;
            _Scale = scale;
        }

        internal int PageIndex {
            get {
                return _PageIndex;
            }
        }
        internal Point Source {
            get {
                return _Source;
            }
        }
        internal Point Destination {
            get {
                return _Destination;
            }
        }
        internal Size Size {
            get {
                return _Size;
            }
        }
        internal float Scale {
            get {
                return _Scale;
            }
        }
    }
}
