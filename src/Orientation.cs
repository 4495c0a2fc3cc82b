/*
 * Declares the two page orientations, portrait and landscape, as an enum.
 */
namespace ceTe.DynamicPDF.Viewer {

    internal enum Orientation {
        Portrait,
        Landscape
    }
}
